/*
 * Checks GlobalVariables, the game-wide state reached as GlobalVariables.main once the example
 * scene has run one frame. The tests cover dictionary translation, the per-language file of
 * untranslated keys, party order and companion cycling, the reset done by New, and settings that
 * PlayerPrefs applies at start. Globals builds the scene and steps one frame before handing back
 * main. Dictionary and untranslated files are written before Globals is called, so they already
 * exist when the scene starts.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class GameStateTests : WorldTest
{
    static GlobalVariables Globals()
    {
        ExampleScene.Build();
        Engine.Step(Frame);
        return GlobalVariables.main;
    }

    /// <summary>
    /// Returns the untranslated-keys file for a language with \r stripped, so the asserts hold on
    /// either line ending. Returns null when no such file exists.
    /// </summary>
    static string Untranslated(string language)
    {
        string file = Path.Combine(Application.dataPath, "Locale/Dictionary/" + language + "_untranslated.json");
        return File.Exists(file) ? File.ReadAllText(file).Replace("\r", "") : null;
    }

    [Fact]
    public void J21_Translation()
    {
        WriteAsset("Resources/Text/Dictionary/Italian.json", "{\n \"Hello, World.\":\"Ciao<br>mondo\",\n}\n");
        WriteAsset("Resources/Text/Dictionary/English.json", "{\n \"Hello world\":\"Hi world\",\n}\n");
        var g = Globals();
        // The English key "Hello world" matches "HELLO WORLD", so the lookup ignores case.
        Assert.Equal("Hi world", GlobalVariables.Translate("HELLO WORLD"));
        g.SetLocalization("Italian");
        // "hello,\nworld" is expected to match the key "Hello, World.", and the <br> in the value
        // comes back as \n.
        Assert.Equal("Ciao\nmondo", GlobalVariables.Translate("hello,\nworld"));
        // A key with no entry is returned as it is, and it is added to the Italian untranslated
        // file with an empty value.
        Assert.Equal("Missing", GlobalVariables.Translate("Missing"));
        Assert.Contains(" \"Missing\":\"\",", Untranslated("Italian"));
    }

    [Fact]
    public void UntranslatedKeysAreKeptOncePerLanguageFile()
    {
        // Files that exist before start must keep their entries, with new keys added after them.
        WriteAsset("Locale/Dictionary/Italian_untranslated.json", "{\n \"Old\":\"\",\n}\n");
        WriteAsset("Locale/Dictionary/English_untranslated.json", "{\n \"Kept & old\":\"Kept & old\",\n}\n");
        var g = Globals();
        g.SetLocalization("Italian");
        GlobalVariables.Translate("New");
        GlobalVariables.Translate("New");
        GlobalVariables.Translate(" ");
        // "New" is asked twice but listed once, and the whitespace-only key is not listed.
        Assert.Equal("{\n \"Old\":\"\",\n \"New\":\"\",\n}\n", Untranslated("Italian"));
        g.SetLocalization("English");
        GlobalVariables.Translate("Plain");
        GlobalVariables.Translate("Salt & pepper");
        // In English a missing key is listed with itself as the value. Plain is expected not to be
        // listed, while "Salt & pepper" is.
        Assert.Equal("{\n \"Kept & old\":\"Kept & old\",\n \"Salt & pepper\":\"Salt & pepper\",\n}\n", Untranslated("English"));
        // Once the GlobalVariables object is gone, Translate returns its input unchanged, and
        // returns null for null.
        Object.Destroy(g.gameObject);
        Engine.Step(Frame);
        Assert.Equal("Plain", GlobalVariables.Translate("Plain"));
        Assert.Null(GlobalVariables.Translate(null));
    }

    [Fact]
    public void J22_Party()
    {
        var s = ExampleScene.Build();
        var bob = ExampleScene.AddCharacter("Bob", new Vector3(2, 0, 0), 0);
        var cid = ExampleScene.AddCharacter("Cid", new Vector3(4, 0, 0), 0);
        var dan = ExampleScene.AddCharacter("Dan", new Vector3(6, 0, 0), 0);
        bob.team = "a";
        cid.team = dan.team = "A";
        cid.parameters.canUseHDev = false;
        Engine.Step(Frame);
        var g = GlobalVariables.main;
        // All four are in the party in this order, and Cid is in it although he cannot use the
        // HDev.
        Assert.Equal(new[] { s.hero, bob, cid, dan }, g.party);
        // true steps forward from the given member and wraps from Dan to the hero; false steps
        // back, so from the hero it wraps to Dan.
        Assert.Equal(bob, g.NextCompanion(true, s.hero));
        Assert.Equal(s.hero, g.NextCompanion(true, dan));
        Assert.Equal(dan, g.NextCompanion(false, s.hero));
        // From Ada, who is not in the party, the expected companion is Bob.
        Assert.Equal(bob, g.NextCompanion(true, s.ada));
        bob.parameters.canUseHDev = dan.parameters.canUseHDev = false;
        // With Bob, Cid and Dan all unable to use the HDev, no companion is left and the result is
        // null.
        Assert.Null(g.NextCompanion(true, s.hero));
    }

    [Fact]
    public void J23_NewGameAndObjective()
    {
        var g = Globals();
        Engine.Run(1f);
        // One second of engine time adds about one second of gameTime.
        Assert.InRange(g.gameTime, 1.0, 1.02);
        g.variables[3] = 1;
        g.switches[4] = true;
        g.credits = 50;
        g.place = g.mission = g.nextLevel = g.objectiveScene = "Town";
        g.objectiveType = GlobalVariables.ObjectiveType.area;
        g.objectivePosition = Vector3.one;
        g.objectiveRadius = 2;
        g.savedEntities["Hero"] = new Entity.Parameters();
        // New clears each value set above. The exception is objectiveScene, which is set to
        // "Scene" rather than emptied.
        g.New();
        Assert.True(g.gameTime == 0 && g.variables[3] == 0 && !g.switches[4] && g.credits == 0 && g.savedEntities.Count == 0 && g.party.Count == 0);
        Assert.Equal("", g.place + g.mission + g.nextLevel);
        Assert.True(g.objectiveType == GlobalVariables.ObjectiveType.none && g.objectivePosition == Vector3.zero && g.objectiveRadius == 0);
        Assert.Equal("Scene", g.objectiveScene);
    }

    [Fact]
    public void J42_Settings()
    {
        // Settings are stored before the scene is built, and the first frame is expected to apply
        // them to Vibration and to the orbit speeds.
        PlayerPrefs.SetInt("Vibration", 0);
        PlayerPrefs.SetFloat("MouseSpeedX", 100);
        PlayerPrefs.SetFloat("MouseSpeedY", 50);
        var s = ExampleScene.Build();
        var options = new GameObject("Options").AddComponent<Options>();
        new GameObject("Vibration").AddComponent<Vibration>();
        Engine.Step(Frame);
        var orbit = s.camera.GetComponent<MouseOrbit>();
        Assert.False(Vibration.vibrationOn);
        Assert.Equal((100f, 50f), (orbit.xSpeed, orbit.ySpeed));
        // A fresh Options reports no change until ChangedValue is called.
        Assert.False(options.HaveBeenChanged());
        options.ChangedValue();
        Assert.True(options.HaveBeenChanged());
    }
}
