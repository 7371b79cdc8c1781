/*
 * Checks how scene dialogue text moves between the actions and one Resources text file, in which
 * line N holds the text for dialogue index N. It covers export, import on the next frame, swapping
 * two indices, and writing a help file. Each test builds the example scene and adds events made by
 * the Line and Choice helpers. It then calls a static SceneEvent method, or steps the engine, and
 * reads back the file or the actions. A break inside a line is stored in the file as <br> and
 * comes back as \n.
 */
using System.IO;
using UnityEngine;
using Xunit;
using T = SceneEvent.Action.types;

public class DialogueTextTests : WorldTest
{
    const string Fnt = "Resources/Text/English/Scene.fnt";

    /// <summary>
    /// Builds a dialogue action: intValue1 is its line index in the text file, tempString1 its
    /// shown text, and speaker may be null.
    /// </summary>
    static SceneEvent.Action Line(int index, string text, Entity speaker = null)
    {
        return new SceneEvent.Action(null) { type = T.dialogue, intValue1 = index, tempString1 = text, entity1 = speaker };
    }

    // A choice of two answers; its question and four answer slots take the indices from first on.
    static SceneEvent.Action Choice(Entity speaker, int first, string question = "", string yes = "", string no = "")
    {
        return new SceneEvent.Action(null)
        {
            type = T.show_decision, entity1 = speaker, intValue1 = 2, tempString1 = question, tempString2 = yes, tempString3 = no,
            intValue2 = first, intValue3 = first + 1, intValue4 = first + 2, intValue5 = first + 3, intValue6 = first + 4
        };
    }

    /// <summary>
    /// Reads a file under Application.dataPath, the folder that the dialogue file path is relative
    /// to.
    /// </summary>
    static string Read(string path)
    {
        return File.ReadAllText(Path.Combine(Application.dataPath, path));
    }

    [Fact]
    public void J17_Export()
    {
        var s = ExampleScene.Build();
        // The hero line takes index 1 and the choice takes index 3 onward. The last line asks for
        // index 0, which the example scene's Ada line already holds.
        var ev = AddEvent<SceneEvent>("Event", Line(1, "Two\r\nlines", s.hero), Choice(s.ada, 3, "Which?", "Yes", "No"), Line(0, "Clash", s.hero));
        // Marks this event as last modified; the test expects its line, not Ada's, to give up the
        // clashing index.
        SceneEvent.lastModified = ev;
        Directory.CreateDirectory("Assets/Resources/Text/English");

        SceneEvent.UpdateDialoguesText();

        // Ada keeps index 0 and the \r\n becomes <br>. Clash moves to 2, the first free index, and
        // the choice fills indices 3 to 5. The file ends with an empty line and a newline.
        Assert.Equal(ExampleScene.AdaLine + "\nTwo<br>lines\nClash\nWhich?\nYes\nNo\n\n", Read(Fnt));
        Assert.Equal(2, ev.actions[2].intValue1);
    }

    [Fact]
    public void ExportWithoutLinesKeepsTheFile()
    {
        var s = ExampleScene.Build();
        // Removes the talk line, so there is no dialogue to export and the old file must stay as
        // it is.
        s.talk.actions.RemoveAt(0);
        WriteAsset(Fnt, "Old");

        SceneEvent.UpdateDialoguesText();

        Assert.Equal("Old", Read(Fnt));
    }

    [Fact]
    public void J18_Import()
    {
        var s = ExampleScene.Build();
        // Runs once with \n and once with \r\n line endings; both must load the same text.
        foreach (string newline in new[] { "\n", "\r\n" })
        {
            var sub = AddEvent<SubEvent>("Sub", Line(1, "kept"), Line(2, "old"), Choice(null, 3));
            WriteAsset(Fnt, string.Join(newline, "Hello<br>there", "", "Second", "Which?", "Yes", "No"));

            Engine.Step(Frame);

            // The <br> in the file comes back as a real line break.
            Assert.Equal("Hello\nthere", s.talk.actions[0].tempString1);
            var choice = sub.actions[2];
            Assert.Equal(new[] { "kept", "Second", "Which?", "Yes", "No" },
                new[] { sub.actions[0].tempString1, sub.actions[1].tempString1, choice.tempString1, choice.tempString2, choice.tempString3 });
        }
    }

    [Fact]
    public void J19_Swap()
    {
        var s = ExampleScene.Build();
        var ev = AddEvent<SceneEvent>("Event", Line(2, "Line two", s.hero));
        WriteAsset(Fnt, "Line zero\nLine one\nLine two");

        // -1 names no dialogue, so nothing changes and the returned list is empty.
        Assert.Empty(SceneEvent.ReplaceDialogueIndex(-1, 2));
        // Swaps indices 0 and 2 wherever they are used and returns each event it changed.
        var changed = SceneEvent.ReplaceDialogueIndex(0, 2);

        Assert.Equal(new SceneEvent[] { s.talk, ev }, changed);
        Assert.Equal(2, s.talk.actions[0].intValue1);
        Assert.Equal("Line two", s.talk.actions[0].tempString1);
        Assert.Equal(0, ev.actions[0].intValue1);
        Assert.Equal("Line zero", ev.actions[0].tempString1);
    }

    [Fact]
    public void J20_HelpFile()
    {
        var s = ExampleScene.Build();
        // Ada speaks indices 1 and 8, the hero speaks 2 and the choice, and index 9 has no
        // speaker.
        AddEvent<SceneEvent>("Event", Line(1, "", s.ada), Line(2, "", s.hero), Choice(s.hero, 3), Line(8, "", s.ada), Line(9, ""));
        string help = Path.Combine(Application.dataPath, "Locale/English/Scene.txt");
        foreach (string newline in new[] { "\n", "\r\n" })
        {
            WriteAsset(Fnt, string.Join(newline, "Welcome.", "Follow me.", "Where<br>to?", "Which way?", "North", "South", "", "", "Welcome.", "Nobody"));

            SceneEvent.WriteHelpFile();

            // Entries are numbered from 1 in file order, and <br> becomes a line break. The choice
            // question is listed, but its answers are not. Index 8, which repeats index 0's text,
            // and the speakerless index 9 get no entry.
            Assert.Equal("• 1 (Ada): Welcome.\n• 2 (Ada): Follow me.\n• 3 (Hero): Where\nto?\n• 4 (Hero): Which way?\n", File.ReadAllText(help));
        }

        // Deletes the help file first, so the play-mode call can be shown to write nothing.
        File.Delete(help);
        Application.isPlaying = true;
        SceneEvent.WriteHelpFile();
        Assert.False(File.Exists(help));
    }
}
