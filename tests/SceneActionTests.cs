/*
 * Runs scripted scene actions in a built ExampleScene on a simulated clock, then checks the UI,
 * audio, camera, characters and global variables they leave behind. Each test registers events
 * with AddEvent and then alternates Engine.Run or Engine.Step with Press and assertions, so the
 * order of runs and presses decides which action is reached. A trailing Set action writes a
 * variable the test reads, which shows how far an event has got. Wav writes silent PCM clips into
 * Resources for the voice tests.
 */
using System.IO;
using System.Text;
using CombatSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using A = SceneEvent.Action;
using T = SceneEvent.Action.types;

public class SceneActionTests : WorldTest
{
    readonly ExampleScene s;

    /// <summary>
    /// xUnit makes a new instance for every test, so each test starts from a newly built scene.
    /// </summary>
    public SceneActionTests() => s = ExampleScene.Build();

    /// <summary>
    /// Transform.Find takes a slash-separated child path under the main UI container and gives null
    /// when it is absent, so Txt would then throw.
    /// </summary>
    static Transform Ui(string path) => UIObjectsContainer.main.transform.Find(path);
    static Text Txt(string path) => Ui(path).GetComponent<Text>();
    /// <summary>
    /// Tests use slots 1 to 3 as progress markers that Set actions write.
    /// </summary>
    static int Var(int i) => GlobalVariables.main.variables[i];
    /// <summary>
    /// Holds its event until Press is called, which splits a script into stages the test steps
    /// through one at a time.
    /// </summary>
    static A Button() => new A(null) { type = T.wait_for_action_button };
    /// <summary>
    /// Placed after other actions, it shows that the event has moved past them.
    /// </summary>
    static A Set(int i, int v) => new A(null) { type = T.set_variable, intValue1 = i, intValue2 = v };

    /// <summary>
    /// Writes a mono 16-bit PCM WAV under the Resources folder, so it can be loaded by its path
    /// without extension; at 8000 Hz the length is samples / 8000 seconds, e.g. 8000 gives 1 s and
    /// 4000 gives 0.5 s.
    /// </summary>
    static void Wav(string path, int samples)
    {
        string f = Path.Combine(Application.dataPath, "Resources", path + ".wav");
        // Creates the nested Dub/language/Scene folders, since File.Create fails when the folders
        // are missing.
        Directory.CreateDirectory(Path.GetDirectoryName(f));
        using var w = new BinaryWriter(File.Create(f));
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size counts everything after this field: 4 bytes of WAVE, 24 of the fmt chunk
        // and 8 of the data header make 36, plus 2 bytes for each 16-bit sample.
        w.Write(36 + 2 * samples);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // The fmt chunk is written as five little-endian ints: chunk size 16; PCM format 1 and one
        // channel, packed into one int; 8000 Hz; 16000 bytes per second; and block align 2 with 16
        // bits per sample, packed into the last.
        foreach (int v in new[] { 16, 1 | 1 << 16, 8000, 16000, 2 | 16 << 16 }) w.Write(v);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(2 * samples);
        // Zero bytes are silence, and only the length matters to the tests.
        w.Write(new byte[2 * samples]);
    }

    [Fact]
    public void J4_DialogueLine()
    {
        Wav("Dub/English/Scene/1", 8000);
        string second = "The valley is quiet at this hour of night.";
        AddEvent<SceneEvent>("E", new A(null) { type = T.enable_movement },
            new A(null) { type = T.dialogue, entity1 = s.ada, tempString1 = "Hello there." },
            new A(null) { type = T.dialogue, entity1 = s.ada, intValue1 = 1, tempString1 = second }, Set(1, 5));
        // At 0.3 s the first line is fully shown with the speaker's name, and its one-second voice
        // is playing from her head; a clip's name is its file name without extension.
        Engine.Run(0.3f);
        Assert.Equal("Ada", Txt("UIDialogue/Name").text);
        Assert.Equal("Hello there.", Txt("UIDialogue/Text").text);
        Assert.Equal(1f, Txt("UIDialogue/Text").color.a);
        AudioSource voice = s.ada.head.GetComponent<AudioSource>();
        Assert.True(voice.isPlaying);
        Assert.Equal("1", voice.clip.name);

        // By 1.5 s the clip has ended and its source is gone from the head, and the second line
        // has replaced the first without a press.
        Engine.Run(1.2f);
        Assert.Null(s.ada.head.GetComponent<AudioSource>());
        Assert.Equal(second, Txt("UIDialogue/Text").text);
        // After this press and one second, the text is opaque and the Enter prompt is up, so the
        // line now waits for the next press.
        Press();
        Engine.Run(1f);
        Assert.Equal(1f, Txt("UIDialogue/Text").color.a);
        Assert.True(Ui("UIDialogue/Enter").GetComponent<RawImage>().color.a > 0.9f);
        // The second press lets the event reach Set(1, 5) and fades the box out; the pause menu
        // log holds both lines, with the speaker's name in italics before the first.
        Press();
        Engine.Run(0.5f);
        Assert.Equal(5, Var(1));
        Assert.True(Txt("UIDialogue/Text").color.a <= 0);
        Assert.Contains("<i>Ada:</i>\nHello there.", PauseMenu.log);
        Assert.Contains(second, PauseMenu.log);
    }

    [Fact]
    public void J5_Choice()
    {
        // answers[0] and answers[1] set variable 1 to 1 or 2; answers[2] sets it to 3 and then
        // asks a nested two-option question, whose Yes branch sets variable 2.
        var answers = new SceneEvent[3];
        for (int i = 0; i < 2; i++) answers[i] = AddEvent<SubEvent>("Answer" + i, Set(1, i + 1));
        var yes = AddEvent<SubEvent>("Yes", Set(2, 1));
        answers[2] = AddEvent<SubEvent>("Answer2", Set(1, 3), new A(null) { type = T.show_decision, intValue1 = 2,
            tempString1 = "Sure?", tempString2 = "Yes", tempString3 = "No", event1 = yes });
        // Three options fill three of the selector's four texts, and the fourth stays empty, as
        // checked below.
        AddEvent<SceneEvent>("E", new A(null) { type = T.show_decision, entity1 = s.ada, intValue1 = 3, tempString1 = "Which way?",
            tempString2 = "North", tempString3 = "East", tempString4 = "South", emotion2 = Emotion.types.Fear,
            event1 = answers[0], event2 = answers[1], event3 = answers[2] });
        Engine.Run(0.5f);
        Assert.Equal("Which way?", Txt("UIDialogue/Text").text);
        Assert.False(s.input.isControllable);
        // First the question text shows and the player loses control; this press brings up the
        // selector.
        Press();
        Engine.Run(0.5f);
        ChoiceSelector selector = UIObjectsContainer.main.ChoiceSelector;
        Assert.Equal(new[] { "North", "East", "South", "" }, System.Array.ConvertAll(selector.texts, t => t.text));
        Assert.Equal(1f, selector.alpha);
        // A downward move followed by a neutral one, each given a frame, leaves the selection on
        // index 2, South.
        s.input.OnMenuMove(new InputValue(new Vector2(0, -1)));
        Engine.Step(Frame);
        s.input.OnMenuMove(new InputValue(Vector2.zero));
        Engine.Step(Frame);
        Assert.Equal(2, selector.selectedButton);
        // Confirming South runs answers[2], which sets variable 1 to 3 and then opens the nested
        // question.
        Press();
        Engine.Run(1.2f);
        Assert.Equal(3, Var(1));
        Engine.Run(1.5f);
        // The nested selector starts on index 0, Yes, so the next press confirms it.
        Assert.Equal(0, selector.selectedButton);
        Press();
        Engine.Run(1.2f);
        // Yes has run; once the whole chain ends, control returns and the selector is hidden.
        Assert.Equal(1, Var(2));
        Assert.True(s.input.isControllable);
        Assert.Equal(0f, selector.alpha);
    }

    [Fact]
    public void J6_MessageBox()
    {
        // The action gives lower-case "notice", and "Door is locked" without its full stop, yet
        // the test expects the mapped texts, so lookup must allow for case and the trailing stop.
        WriteAsset("Resources/Text/Dictionary/English.json", "{\n \"Notice\":\"Avviso\",\n \"Door is locked.\":\"La porta è chiusa.\"\n}");
        var tex = new Texture2D(4, 4);
        AddEvent<SceneEvent>("E", new A(null) { type = T.message_box, tempString1 = "notice", tempString2 = "Door is locked", texture1 = tex }, Set(1, 1));
        Engine.Run(0.5f);
        CanvasGroup box = UIObjectsContainer.main.messageBox;
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal(1f, box.alpha);
        Assert.Equal("Avviso", UIObjectsContainer.main.messageBoxTitle.text);
        Assert.Equal("La porta è chiusa.", UIObjectsContainer.main.messageBoxText.text);
        Assert.Same(tex, UIObjectsContainer.main.messageBoxImage.texture);
        Assert.True(UIObjectsContainer.main.messageBoxImage.enabled);
        // The box holds the event, so Set(1, 1) has still not run a second later.
        Engine.Run(1f);
        Assert.Equal(0, Var(1));
        // A press closes the box and lets the event go on; the log keeps the translated title in
        // italics above the text.
        Press();
        Engine.Run(0.5f);
        Assert.False(box.gameObject.activeSelf);
        Assert.Equal(1, Var(1));
        Assert.Contains("<i>Avviso:</i>\nLa porta è chiusa.", PauseMenu.log);
    }

    [Fact]
    public void J7_MissionPopup()
    {
        WriteAsset("Resources/Text/Dictionary/English.json", "{\n \"New objective\":\"New goal\"\n}");
        AddEvent<SceneEvent>("E", new A(null) { type = T.mission_dialogue, tempString1 = "Find the key", boolValue1 = true });
        Engine.Run(2 * Frame);
        UIMessage popup = Ui("UIMessage(Clone)").GetComponent<UIMessage>();
        // The title is the dictionary entry for New objective, upper-cased.
        Assert.Equal("NEW GOAL", popup.titleRenderer.text);
        Assert.Equal("Find the key", popup.textRenderer.text);
        Assert.Equal("Find the key", GlobalVariables.main.mission);
        // x is the starting place; after a second the popup must be at least 500 units left of it,
        // but not left of 640.
        float x = popup.transform.localPosition.x;
        Engine.Run(1f);
        Assert.InRange(popup.transform.localPosition.x, 640, x - 500);
        // After 4.5 more seconds it has slid past 0 and faded out.
        Engine.Run(4.5f);
        Assert.True(popup.transform.localPosition.x < 0);
        Assert.True(popup.background.alpha <= 0);
        Engine.Run(5f);
        // Comparing with == uses Unity's overloaded equality, which is true once the object is
        // destroyed; Assert.Null would not see that.
        Assert.True(popup == null);
    }

    [Fact]
    public void J8_Camera()
    {
        // The pivot at x 10 becomes the parent for the second move, and an offset of (0,1,-2) from
        // it ends at (10,1,-2).
        var pivot = new GameObject("Pivot").transform;
        pivot.position = new Vector3(10, 0, 0);
        AddEvent<SceneEvent>("E", new A(null) { type = T.move_camera, vector31 = new Vector3(1, 2, 3), quaternion1 = Quaternion.Euler(10, 90, 0), floatValue2 = 40 }, Button(),
            new A(null) { type = T.move_camera, transform1 = pivot, vector31 = new Vector3(0, 1, -2), quaternion1 = Quaternion.identity, floatValue1 = 1, boolValue1 = true }, Set(1, 1),
            new A(null) { type = T.wait, floatValue1 = 1 }, new A(null) { type = T.restore_camera }, Button(),
            new A(null) { type = T.quake, floatValue1 = 0.3f, floatValue2 = 1, boolValue2 = true }, Set(1, 2));
        // The first move has no duration, so within one frame it turns MouseOrbit off and sets
        // position, yaw 90 and field of view 40.
        Engine.Step(Frame);
        Transform cam = s.camera.transform;
        MouseOrbit orbit = cam.GetComponent<MouseOrbit>();
        Assert.False(orbit.enabled);
        Assert.Equal(new Vector3(1, 2, 3), cam.position);
        Assert.Equal(90f, cam.eulerAngles.y, 3);
        Assert.Equal(40f, s.camera.fieldOfView);
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(1, 2, 3), cam.position);
        // The second move takes one second and holds the event: variable 1 is still 0 at 0.5 s and
        // is 1 at 1.05 s.
        Press();
        Engine.Run(0.5f);
        Assert.Same(pivot, cam.parent);
        Assert.Equal(0, Var(1));
        Engine.Run(0.55f);
        Assert.Equal(1, Var(1));
        // Then comes the one-second wait; by then the camera stands within 0.05 of the pivot
        // offset (10,1,-2).
        Engine.Run(0.9f);
        Assert.True(Vector3.Distance(new Vector3(10, 1, -2), cam.position) < 0.05f);
        // restore_camera removes the parent and turns MouseOrbit back on, leaving the camera 3
        // units from the hero's head.
        Engine.Run(0.5f);
        Assert.True(orbit.enabled);
        Assert.Null(cam.parent);
        Assert.Equal(3f, Vector3.Distance(cam.position, s.hero.head.position), 2);
        Press();
        float shake = 0;
        // Steps one frame at a time while variable 1 is still 1 and keeps the largest jump per
        // frame; the loop ends when Set(1, 2) runs after the quake.
        for (Vector3 last = cam.position; Var(1) == 1; last = cam.position)
        {
            Engine.Step(Frame);
            shake = System.Math.Max(shake, Vector3.Distance(last, cam.position));
        }
        Assert.True(shake > 0.1f);
        // Half a second after the quake the camera should stand still, moving less than 0.01 in a
        // frame.
        Engine.Run(0.5f);
        Vector3 still = cam.position;
        Engine.Step(Frame);
        Assert.True(Vector3.Distance(still, cam.position) < 0.01f);
    }

    [Fact]
    public void J9_ScriptedCharacters()
    {
        var clip = new AnimationClip { name = "Wave" };
        Animator animator = s.hero.GetComponent<Animator>();
        // The plain controller is kept so the test can check that it is put back once the custom
        // animation ends.
        var basic = animator.runtimeAnimatorController = new RuntimeAnimatorController();
        AddEvent<SceneEvent>("E", new A(null) { type = T.set_active_character, entity1 = s.player },
            new A(null) { type = T.move_character, entity1 = s.ada, vector31 = new Vector3(3, 0, 5), floatValue1 = 2, boolValue2 = true },
            new A(null) { type = T.rotate_character, entity1 = s.ada, vector31 = Vector3.zero, boolValue2 = true },
            new A(null) { type = T.look_at_character, entity1 = s.ada },
            new A(null) { type = T.animate, entity1 = s.hero, animation1 = clip, floatValue1 = 0.5f, floatValue2 = 0.1f, boolValue1 = true }, Set(1, 1));
        // At 0.3 s Ada has hardly left her start near (0,0,5), and the player has no control.
        Engine.Run(0.3f);
        Assert.False(s.input.isControllable);
        Assert.True(Vector3.Distance(new Vector3(0, 0, 5), s.ada.transform.position) < 0.2f);
        // Half-way through the two-second walk she faces +x, yaw 90, toward the target at x 3.
        Engine.Run(1.5f);
        Assert.Equal(90f, s.ada.transform.eulerAngles.y, 2);
        Assert.InRange(s.ada.transform.position.x, 0.5f, 2.9f);
        Engine.Run(2.1f);
        // By 3.9 s she stands within 0.1 of (3, 5) on the ground plane and has turned toward the
        // origin named by vector31 zero, which is the yaw of the direction -p.
        Vector3 p = s.ada.transform.position;
        Assert.True(new Vector2(p.x - 3, p.z - 5).magnitude < 0.1f);
        Assert.Equal(Quaternion.LookRotation(-p.normalized).eulerAngles.y, s.ada.transform.eulerAngles.y, 1);
        Assert.Same(s.hero.head, s.ada.lookingTarget);
        // animate wraps the controller in an override whose CustomAnimation slot holds the clip,
        // and plays that state; within 0.7 s the plain controller is back and Set(1, 1) has run.
        var over = (AnimatorOverrideController)animator.runtimeAnimatorController;
        Assert.Same(clip, over["CustomAnimation"]);
        Assert.Equal(Animator.StringToHash("CustomAnimation"), animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
        Engine.Run(0.7f);
        Assert.Same(basic, animator.runtimeAnimatorController);
        Assert.Equal(1, Var(1));
    }

    [Fact]
    public void J10_ScreenEffects()
    {
        var red = new Color(1, 0, 0);
        // Each fade lasts one second and holds the event, so the three fades run one after
        // another: alpha goes up to 1, then the colour goes from black to red, then alpha goes
        // back to 0.
        AddEvent<SceneEvent>("E", new A(null) { type = T.fade_out, floatValue1 = 1, boolValue1 = true },
            new A(null) { type = T.fade_to_color, floatValue1 = 1, color1 = Color.black, color2 = red, boolValue1 = true },
            new A(null) { type = T.fade_in, floatValue1 = 1, color1 = red, boolValue1 = true },
            new A(null) { type = T.appear_letterboxing }, Button(), new A(null) { type = T.remove_letterboxing });
        Engine.Run(0.5f);
        RawImage fade = UIObjectsContainer.main.Fade.GetComponent<RawImage>();
        Transform top = UIObjectsContainer.main.LetterboxTopBlack.transform, bottom = UIObjectsContainer.main.LetterboxBottomBlack.transform;
        // Half-way through fade_out, alpha is about 0.5.
        Assert.Equal(0.5f, fade.color.a, 1);
        Engine.Run(0.55f);
        Assert.Equal(1f, fade.color.a);
        Engine.Run(0.5f);
        // At 1.55 s fade_to_color is half-way, so red is 0.5, and green stays 0 because neither
        // end colour has any.
        Assert.Equal(0.5f, fade.color.r, 1);
        Assert.Equal(0f, fade.color.g);
        Engine.Run(1f);
        // At 2.55 s the colour is full red and fade_in is half-way at alpha 0.5; by 3.15 s it has
        // finished.
        Assert.Equal(1f, fade.color.r);
        Assert.Equal(0.5f, fade.color.a, 1);
        Engine.Run(0.6f);
        Assert.Equal(0f, fade.color.a);
        // The letterbox bars grow their y scale from 0 to 1 over about a second; once the press is
        // given, removing them shrinks the bars back to y 0.
        Assert.InRange(top.localScale.y, 0.1f, 0.5f);
        Engine.Run(1f);
        Assert.Equal(Vector3.one, top.localScale);
        Assert.Equal(Vector3.one, bottom.localScale);
        Press();
        Engine.Run(0.3f);
        Assert.InRange(bottom.localScale.y, 0.1f, 0.5f);
        Engine.Run(1f);
        Assert.Equal(new Vector3(1, 0, 1), bottom.localScale);
    }

    [Fact]
    public void J11_MusicAndSounds()
    {
        // 80000 samples at 8000 Hz last 10 s, and the bell's 4000 samples last 0.5 s.
        AudioClip theme = AudioClip.Create("Theme", 80000, 1, 8000, false), battle = AudioClip.Create("Battle", 80000, 1, 8000, false);
        AudioClip bell = AudioClip.Create("Bell", 4000, 1, 8000, false);
        AddEvent<SceneEvent>("E", new A(null) { type = T.start_music, audio1 = theme, floatValue2 = 0.8f }, Button(),
            new A(null) { type = T.start_music, audio1 = battle, floatValue1 = 1, floatValue2 = 0.6f, boolValue1 = true },
            new A(null) { type = T.start_sound, audio1 = bell, transform1 = s.ada.transform, vector31 = Vector3.up, boolValue1 = true },
            new A(null) { type = T.fade_music, floatValue1 = 1, boolValue1 = true }, Set(1, 1));
        AudioSource music = s.camera.GetComponent<AudioSource>();
        Engine.Run(0.2f);
        Assert.Same(theme, music.clip);
        Assert.True(music.isPlaying);
        Assert.Equal(0.8f, music.volume);
        Press();
        Engine.Run(0.5f);
        Assert.Same(theme, music.clip);
        // Half a second into the change, the old clip has faded from 0.8 to about 0.4.
        Assert.Equal(0.4f, music.volume, 1);
        Engine.Run(1f);
        // After one second the new clip has taken over and fades up; half a second later it is
        // half-way to 0.6.
        Assert.Same(battle, music.clip);
        Assert.True(music.isPlaying);
        Assert.Equal(0.3f, music.volume, 1);
        Engine.Run(0.6f);
        // The sound plays from a one-shot object parented to Ada and raised by vector31 from her
        // position (0,0,5); by now the music has reached 0.6.
        GameObject shot = GameObject.Find("One shot audio");
        Assert.Same(s.ada.transform, shot.transform.parent);
        Assert.Equal(new Vector3(0, 1, 5), shot.transform.position);
        Assert.True(shot.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0.6f, music.volume, 1);
        Engine.Run(0.5f);
        // The half-second bell has ended and its object is destroyed, yet variable 1 is still 0
        // because fade_music holds the event for a second; after that the clip is cleared.
        Assert.True(shot == null);
        Assert.Equal(0, Var(1));
        Engine.Run(0.6f);
        Assert.Null(music.clip);
        Assert.Equal(1, Var(1));
    }

    [Fact]
    public void J12_ChangeScene()
    {
        AudioSource music = s.camera.GetComponent<AudioSource>();
        music.clip = AudioClip.Create("Theme", 80000, 1, 8000, false);
        music.Play();
        // The test expects variable 3 and the same GlobalVariables object to carry over, while
        // after the load the objective set here is back to none and saving is on again.
        AddEvent<SceneEvent>("E", Set(3, 7), new A(null) { type = T.enable_save },
            new A(null) { type = T.set_mission_position, objectiveType1 = GlobalVariables.ObjectiveType.position, vector31 = Vector3.one },
            new A(null) { type = T.change_scene, stringValue1 = "Next" });
        Engine.Step(Frame);
        // Set so that the test can see the scene change reset it to false.
        PauseMenu.paused = true;
        GlobalVariables vars = GlobalVariables.main;
        Assert.False(vars.canSave);
        RawImage fade = UIObjectsContainer.main.Fade.GetComponent<RawImage>();
        // At 1.75 s the fade is half-way, the music is silent and time is stopped, while the old
        // scene is still active.
        Engine.Run(1.75f);
        Assert.Equal(0.5f, fade.color.a, 1);
        Assert.Equal(0f, MusicManager.main.musicVolume);
        Assert.Equal(0f, music.volume);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Scene", SceneManager.GetActiveScene().name);
        // By 3.55 s Next is active, time runs again, no script is running, and Next has no camera
        // tagged main.
        Engine.Run(1.8f);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.Same(vars, GlobalVariables.main);
        Assert.Equal(7, vars.variables[3]);
        Assert.True(vars.canSave);
        Assert.Equal(GlobalVariables.ObjectiveType.none, vars.objectiveType);
        Assert.False(PauseMenu.paused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(SceneEvent.scriptRunning);
        Assert.Null(Camera.main);
    }

    [Fact]
    public void DialogueWithBoolValue1GoesOnAndClosesByItselfWhenPlayerInControl()
    {
        // The line has no speaker, so the name is empty; boolValue1 true lets the event go past
        // the dialogue at once, so Set(1, 1) runs in the first frame.
        AddEvent<SceneEvent>("E", new A(null) { type = T.dialogue, tempString1 = "Twelve chars", boolValue1 = true }, Set(1, 1), Button());
        Engine.Step(Frame);
        Assert.Equal(1, Var(1));
        Assert.Equal("", Txt("UIDialogue/Name").text);
        // At 1.8 s the text is full but no Enter prompt shows, and by 2.4 s the box has faded out
        // while the event waits on Button.
        Engine.Run(1.8f);
        Assert.Equal(1f, Txt("UIDialogue/Text").color.a);
        Assert.Equal(0f, Ui("UIDialogue/Enter").GetComponent<RawImage>().color.a);
        Engine.Run(0.6f);
        Assert.True(Txt("UIDialogue/Text").color.a <= 0);
    }

    [Fact]
    public void ChoiceLockedByEmotionIsNotConfirmedUntilPlayerHasIt()
    {
        // Both options need Bravery, which the hero lacks, so nothing can be chosen: a press
        // leaves the selector up and variable 1 at 0.
        AddEvent<SceneEvent>("E", new A(null) { type = T.show_decision, intValue1 = 2, tempString1 = "Jump?", tempString2 = "Yes", tempString3 = "Yes!",
            emotion1 = Emotion.types.Bravery, emotion2 = Emotion.types.Bravery, floatValue1 = 0.5f }, Set(1, 1));
        Engine.Run(1.2f);
        ChoiceSelector selector = UIObjectsContainer.main.ChoiceSelector;
        Assert.Equal(1f, selector.alpha);
        Assert.False(selector.canSelectSomething);
        Press();
        Engine.Run(1.2f);
        Assert.Equal(1f, selector.alpha);
        Assert.Equal(0, Var(1));
        // With Bravery added, the next press confirms and Set(1, 1) runs.
        s.hero.emotions.Add(Emotion.types.Bravery);
        Press();
        Engine.Run(1.2f);
        Assert.Equal(1, Var(1));
    }

    [Fact]
    public void DelayedCameraMoveLetsEventGoOnAndANewMoveCancelsIt()
    {
        var far = new Vector3(0, 20, 0);
        // floatValue3 delays the first move without holding the event, so Set(1, 1) runs in the
        // first frame while MouseOrbit is still on, and the camera reaches (0,5,0) by 0.6 s.
        AddEvent<SceneEvent>("E", new A(null) { type = T.move_camera, vector31 = new Vector3(0, 5, 0), floatValue3 = 0.5f }, Set(1, 1), Button(),
            new A(null) { type = T.move_camera, vector31 = far, floatValue1 = 2 }, Button(), new A(null) { type = T.move_camera, vector31 = Vector3.one });
        Engine.Step(Frame);
        Transform cam = s.camera.transform;
        Assert.Equal(1, Var(1));
        Assert.True(cam.GetComponent<MouseOrbit>().enabled);
        Engine.Run(0.6f);
        Assert.Equal(new Vector3(0, 5, 0), cam.position);
        Press();
        Engine.Run(0.5f);
        // Half a second into the two-second move toward y 20, the camera is between y 5.5 and y
        // 10, and the event is already waiting on Button.
        Assert.InRange(cam.position.y, 5.5f, 10f);
        Press();
        Engine.Run(0.5f);
        // The instant third move wins over the unfinished one, leaving the camera at (1,1,1).
        Assert.Equal(Vector3.one, cam.position);
    }

    [Fact]
    public void TeleportLevelsAndLookAtAndControlSwitchAndStopAnimation()
    {
        var spot = new GameObject("Spot").transform;
        spot.position = new Vector3(5, 0, 0);
        spot.rotation = Quaternion.Euler(0, 90, 0);
        Animator animator = s.hero.GetComponent<Animator>();
        var basic = animator.runtimeAnimatorController = new RuntimeAnimatorController();
        // The offset (0,0,2) is taken in the spot's frame: yaw 90 turns local z into +x, so 5 + 2
        // gives x 7, and the 30-degree pitch is dropped, which leaves yaw 90 alone.
        AddEvent<SceneEvent>("E", new A(null) { type = T.teleport, entity1 = s.hero, transform1 = spot, vector31 = new Vector3(0, 0, 2), quaternion1 = Quaternion.Euler(30, 0, 0), boolValue1 = true },
            new A(null) { type = T.look_at, entity1 = s.hero, transform1 = s.ada.transform, boolValue1 = true },
            new A(null) { type = T.set_active_characters }, new A(null) { type = T.animate, entity1 = s.hero, animation1 = new AnimationClip() }, Button(),
            new A(null) { type = T.set_active_characters, boolValue1 = true }, new A(null) { type = T.stop_animation, entity1 = s.hero, floatValue1 = 0.2f });
        Engine.Step(Frame);
        Assert.True(new Vector3(7, 0, 0) == s.hero.transform.position);
        Assert.True(new Vector3(0, 90, 0) == s.hero.transform.eulerAngles);
        Assert.Same(s.ada.head, s.hero.lookingTarget);
        Assert.False(s.input.isControllable);
        // animate with no duration keeps the override controller in place a second later.
        Engine.Run(1f);
        Assert.IsType<AnimatorOverrideController>(animator.runtimeAnimatorController);
        // In the frame after the press, control is back and the look target is cleared.
        Press();
        Engine.Step(Frame);
        Assert.True(s.input.isControllable);
        Assert.Null(s.hero.lookingTarget);
        // stop_animation over 0.2 s brings the plain controller back by 0.3 s.
        Engine.Run(0.3f);
        Assert.Same(basic, animator.runtimeAnimatorController);
    }

    [Fact]
    public void MusicWithSameClipOnlyChangesVolumeAndInstantFadeClearsIt()
    {
        AudioClip theme = AudioClip.Create("Theme", 80000, 1, 8000, false);
        // Both start_music actions use the same clip, so the second keeps it playing and only
        // moves the volume from 1 to 0.5 over a second.
        AddEvent<SceneEvent>("E", new A(null) { type = T.start_music, audio1 = theme, floatValue2 = 1 }, Button(),
            new A(null) { type = T.start_music, audio1 = theme, floatValue1 = 1, floatValue2 = 0.5f, boolValue1 = true }, Button(), new A(null) { type = T.fade_music });
        AudioSource music = s.camera.GetComponent<AudioSource>();
        Engine.Run(0.5f);
        Press();
        Engine.Run(0.5f);
        // Half-way the volume is between 0.7 and 0.8, and playback time has gone past 0.9 s
        // instead of starting again.
        Assert.InRange(music.volume, 0.7f, 0.8f);
        Assert.True(music.time > 0.9f);
        Engine.Run(0.6f);
        Assert.Equal(0.5f, music.volume);
        // fade_music with no duration clears the clip within one frame.
        Press();
        Engine.Step(Frame);
        Assert.Null(music.clip);
    }

    [Fact]
    public void ChangeSceneCallHoldsEventsAndKeepsWhatNextSceneHolds()
    {
        Engine.Step(Frame);
        GlobalVariables vars = GlobalVariables.main;
        vars.objectiveType = GlobalVariables.ObjectiveType.area;
        vars.objectiveScene = vars.saveDeactivationScene = "Next";
        vars.canSave = false;
        // ChangeScene is called directly, before the event is added; after 3.6 s Next is active,
        // the event never ran, and loading is over.
        UIObjectsContainer.ChangeScene("Next");
        AddEvent<SceneEvent>("E", Set(1, 1));
        Engine.Run(3.6f);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.Equal(0, Var(1));
        Assert.False(SceneEvent.loading);
        // The objective and save settings that name Next as their scene are kept after the load.
        Assert.Equal(GlobalVariables.ObjectiveType.area, vars.objectiveType);
        Assert.False(vars.canSave);
    }

    [Fact]
    public void VoiceInPlayersLanguageFirstThenEnglishAtTheCameraWithoutSpeaker()
    {
        // The Italian clip lasts 0.5 s and the English one 1 s, so the 0.5 s length below shows
        // that the player's language is tried first.
        Wav("Dub/Italiano/Scene/1", 4000);
        Wav("Dub/English/Scene/1", 8000);
        Wav("Dub/English/Scene/2", 4000);
        Engine.Step(Frame);
        GlobalVariables.main.localizzation = "Italiano";
        // The tests pair intValue1 0 with file 1 and intValue1 1 with file 2; the second line has
        // no speaker, so its English-only clip 2 plays as a one-shot at the camera's position.
        AddEvent<SceneEvent>("E", new A(null) { type = T.dialogue, entity1 = s.ada, tempString1 = "Ciao." }, new A(null) { type = T.dialogue, intValue1 = 1, tempString1 = "Hm." });
        Engine.Run(3 * Frame);
        Assert.Equal(0.5f, s.ada.head.GetComponent<AudioSource>().clip.length);
        Engine.Run(0.9f);
        GameObject shot = GameObject.Find("One shot audio");
        Assert.Equal("2", shot.GetComponent<AudioSource>().clip.name);
        Assert.True(s.camera.transform.position == shot.transform.position);
        Assert.Equal("Hm.", Txt("UIDialogue/Text").text);
        Engine.Run(0.8f);
        Assert.True(shot == null);
        Assert.True(Txt("UIDialogue/Text").color.a <= 0);

        // With the speaker's head removed, the question's voice (intValue2 1 here gives clip 2)
        // also plays as a one-shot.
        s.ada.head = null;
        AddEvent<SceneEvent>("Q", new A(null) { type = T.show_decision, entity1 = s.ada, intValue1 = 2, intValue2 = 1, tempString1 = "Go?" });
        Engine.Run(3 * Frame);
        Assert.Equal("2", GameObject.Find("One shot audio").GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void MessageBoxWithoutImageAndDescriptionKeepsTitleUntranslated()
    {
        WriteAsset("Resources/Text/Dictionary/English.json", "{\n \"Sword\":\"Spada\"\n}");
        // Although the dictionary maps Sword, the test expects the title as given; with no texture
        // the image stays disabled.
        AddEvent<SceneEvent>("E", new A(null) { type = T.message_box, tempString1 = "Sword", tempString2 = "&wdesc_sword" });
        Engine.Run(0.3f);
        Assert.Equal("Sword", UIObjectsContainer.main.messageBoxTitle.text);
        Assert.False(UIObjectsContainer.main.messageBoxImage.enabled);
    }
}
