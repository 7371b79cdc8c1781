/*
 * Drives the example scene's hero through movement, camera, input, pause, HUD, menus, cursor and
 * water. It does this by calling the input manager's callbacks and advancing simulated time with
 * Engine. xUnit makes a new instance for each test, so the constructor gives every test a fresh
 * scene and its camera's MouseOrbit. Hero, Speed and Cam read live values after each run. A Move
 * value stays in force until the next Move, so tests alternate input calls with runs and compare
 * positions within a tolerance.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Xunit;

public class PlayerTests : WorldTest
{
    readonly ExampleScene s;
    readonly MouseOrbit orbit;

    public PlayerTests()
    {
        s = ExampleScene.Build();
        orbit = s.camera.GetComponent<MouseOrbit>();
    }

    Vector3 Hero => s.hero.transform.position;
    float Speed => s.player.moveSpeed;
    Vector3 Cam => s.camera.transform.position;

    /// <summary>
    /// Sends a stick value through OnMove, then advances the given number of seconds.
    /// </summary>
    void Move(float x, float y, float seconds)
    {
        s.input.OnMove(new InputValue(new Vector2(x, y)));
        Engine.Run(seconds);
    }

    /// <summary>
    /// Passes only when the distance is strictly below within, and reports the actual vector on
    /// failure. A Vector2 argument converts with z set to 0.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.01f)
    {
        Assert.True((expected - actual).magnitude < within, actual.ToString());
    }

    /// <summary>
    /// A silent two-second mono clip at 44100 Hz, used only so playing sources can be matched to
    /// it.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100 * 2, 1, 44100, false);

    /// <summary>
    /// Counts the AudioSources in the scene that are playing the given clip right now.
    /// </summary>
    static int Playing(AudioClip clip) => Object.FindObjectsOfType<AudioSource>().Count(a => a.clip == clip && a.isPlaying);

    [Fact]
    public void J33_PlayerMovement()
    {
        var step = Clip("Step");
        s.player.soundFootstep = new[] { step };
        s.hero.transform.position = new Vector3(0, 2, 0);
        // Dropped from y 2, the hero settles at -0.05, which later checks use as ground height.
        Engine.Run(1);
        float ground = Hero.y;
        Assert.Equal(-0.05f, ground, 2);

        // With the camera turned to yaw 90, forward input is expected to move the hero along +x
        // only.
        orbit.ForceRotation(0, 90);
        Move(0, 1, 2);
        // Expected speeds are 2 walking, 3.5 with run held, 1 with walk held and 0 with the stick
        // released.
        Assert.Equal(2, Speed, 2);
        Assert.True(Hero.x > 3 && Mathf.Abs(Hero.z) < 0.01f);
        s.input.OnRun(new InputValue(1f));
        Engine.Run(3);
        Assert.Equal(3.5f, Speed, 2);
        s.input.OnRun(new InputValue(0f));
        s.input.OnWalk(new InputValue(1f));
        Engine.Run(3);
        Assert.Equal(1, Speed, 2);
        s.input.OnWalk(new InputValue(0f));
        Move(0, 0, 2);
        Assert.Equal(0, Speed, 2);

        // Within 0.4 s the jump rises over a metre, and a second later the hero is back at ground
        // height.
        s.input.OnJump();
        Engine.Run(0.4f);
        Assert.True(Hero.y > ground + 1);
        Engine.Run(1);
        Assert.Equal(ground, Hero.y, 2);
        // At the end, two sources are expected to be playing the footstep clip.
        Assert.Equal(2, Playing(step));
    }

    [Fact]
    public void PlayerWaitsForTheInputManagerAndNeedsNoEntity()
    {
        // Switches the input manager off for half a second, then back on, and removes the entity;
        // forward input must still move the hero.
        s.input.gameObject.SetActive(false);
        Engine.Run(0.5f);
        s.input.gameObject.SetActive(true);
        s.player.entity = null;
        s.player.automaticCrouch = true;
        Move(0, 1, 1);
        Assert.True(Hero.z > 1);
    }

    [Fact]
    public void SteepSlideGroundPushesThePlayerBack()
    {
        var slope = ExampleScene.AddBox("Slope", new Vector3(4, 0, 0), new Vector3(4, 1, 4));
        // Tilted 45 degrees and tagged Slide, the slope keeps the hero below x 3.3 and y 0. Once
        // untagged, the same slope is climbed past x 3.6.
        slope.transform.rotation = Quaternion.Euler(0, 0, 45);
        slope.tag = "Slide";
        Move(1, 0, 3);
        Assert.True(Hero.x < 3.3f && Hero.y < 0);

        slope.tag = "Untagged";
        Engine.Run(2);
        Assert.True(Hero.x > 3.6f && Hero.y > 0.4f);
    }

    [Fact]
    public void PlayerCrouchesUnderALowShelfAndCannotRun()
    {
        // The shelf spans z 6 to 16 with its underside at y 0.9, so the hero reaches it only after
        // running for a while.
        ExampleScene.AddBox("Shelf", new Vector3(1.3f, 1.4f, 11), new Vector3(2, 1, 10));
        s.player.automaticCrouch = true;
        var anim = s.hero.GetComponent<Animator>();
        s.input.OnRun(new InputValue(1f));
        Move(0, 1, 1.5f);
        // After 1.5 s of running the hero is still short of the shelf, upright and at run speed.
        Assert.False(anim.GetBool("Crouching"));
        Assert.Equal(3.5f, Speed, 1);

        Engine.Run(2.5f);
        // Under the shelf the hero crouches, speed drops to 2 despite run being held, and the hero
        // stays on x 0.
        Assert.True(anim.GetBool("Crouching"));
        Assert.Equal(2, Speed, 1);
        Assert.Equal(0, Hero.x, 2);
    }

    [Fact]
    public void J34_OrbitCamera()
    {
        Engine.Run(0.5f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // After half a second the cursor is locked and the camera sits about 3 units from the
        // head.
        Assert.Equal(3, Vector3.Distance(Cam, s.hero.head.position), 1);

        s.input.OnLook(new InputValue(new Vector2(1, 0)));
        Engine.Run(0.5f);
        s.input.OnLook(new InputValue(new Vector2(0, -1)));
        Engine.Run(1);
        s.input.OnLook(new InputValue(Vector2.zero));
        s.hero.transform.position += new Vector3(4, 0, 0);
        Engine.Run(1);
        // The look inputs are expected to end at pitch 60, yaw 125. The camera then sits 3 units
        // behind the head along its view, following the hero's 4-unit shift.
        Near(new Vector2(60, 125), orbit.GetRotation());
        Near(new Vector3(60, 125, 0), s.camera.transform.eulerAngles, 0.1f);
        Near(s.hero.head.position + s.camera.transform.rotation * new Vector3(0, 0, -3), Cam, 0.05f);

        s.input.OnLook(new InputValue(new Vector2(0, 1)));
        Engine.Run(2);
        // Two seconds of upward look stop at pitch -30.
        Assert.Equal(-30, orbit.GetRotation().x, 3);

        // Taking control away frees the cursor on the next frame.
        orbit.isControllable = false;
        Engine.Step(Frame);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void OrbitCameraMeetsWallsWidensWithSpeedAndShakes()
    {
        Engine.Run(1);
        float fov = s.camera.fieldOfView;
        // The wall stands 1.5 units behind the start and is expected to hold the camera between z
        // -1.4 and -1.
        ExampleScene.AddBox("Wall", new Vector3(0, 1, -1.5f), new Vector3(4, 4, 0.2f));
        Engine.Run(1);
        Assert.InRange(Cam.z, -1.4f, -1);

        s.input.OnRun(new InputValue(1f));
        Move(0, 1, 3);
        // Running is expected to widen the field of view by 7 to 8 degrees.
        Assert.InRange(s.camera.fieldOfView, fov + 7, fov + 8);
        Move(0, 0, 3);

        Vector3 still = Cam;
        // Quake moves the camera on the next frame, and it is back in place within 3 s.
        MouseOrbit.Quake(1);
        Engine.Step(Frame);
        Assert.True((Cam - still).magnitude > 0.01f);
        Engine.Run(3);
        Assert.True((Cam - still).magnitude < 0.01f);
    }

    [Fact]
    public void OrbitCameraTurnedByTheGame()
    {
        Engine.Step(Frame);
        // The angle overload applies at once, and the Quaternion target is checked after 0.5 s.
        orbit.ForceRotation(20, 90);
        Near(new Vector3(20, 90, 0), s.camera.transform.eulerAngles);
        orbit.ForceRotation(Quaternion.Euler(30, 45, 0));
        Engine.Run(0.5f);
        Near(new Vector3(30, 45, 0), s.camera.transform.eulerAngles, 0.1f);

        // Angles above 180 are read as negative, so 350 and 270 give -10 and -90.
        orbit.RecalculateXY(new Vector3(350, 270, 0));
        Near(new Vector2(-10, -90), orbit.GetRotation());

        // x sensitivity 100 and y sensitivity 0: half a second of (1,1) input turns yaw from -90
        // to -40 and leaves pitch at -10.
        orbit.UpdateCameraSensitivity(100, 0);
        s.input.OnLook(new InputValue(new Vector2(1, 1)));
        Engine.Run(0.5f);
        Near(new Vector2(-10, -40), orbit.GetRotation());

        s.input.OnLook(new InputValue(Vector2.zero));
        // Sixty frames turning toward a point 100 units along -z bring the yaw to plus or minus
        // 180.
        for (int i = 0; i < 60; i++)
        {
            orbit.RotateTowards(s.hero.head.position + new Vector3(0, 0, -100));
            Engine.Step(Frame);
        }
        Assert.Equal(180, Mathf.Abs(orbit.GetRotation().y), 0);
    }

    [Fact]
    public void J35_InputState()
    {
        Engine.Step(Frame);
        // actionButtonDown stays true for the frame of the press and the next one. A held button
        // does not set it again, but a release followed by a press does.
        s.input.OnAction(new InputValue(1f));
        Assert.True(GameInputManager.actionButtonDown);
        Engine.Step(Frame);
        Assert.True(GameInputManager.actionButtonDown);
        Engine.Step(Frame);
        Assert.False(GameInputManager.actionButtonDown);
        s.input.OnAction(new InputValue(1f));
        Assert.False(GameInputManager.actionButtonDown);
        s.input.OnAction(new InputValue(0f));
        s.input.OnAction(new InputValue(1f));
        Assert.True(GameInputManager.actionButtonDown);

        // Each OnPause call flips PauseMenu.paused.
        s.input.OnPause();
        Assert.True(PauseMenu.paused);
        s.input.OnPause();
        Assert.False(PauseMenu.paused);
    }

    [Fact]
    public void InputFollowsControlPauseAndLife()
    {
        Engine.Step(Frame);
        // Skip only registers while the player has no control.
        s.input.OnSkip(new InputValue(1f));
        Assert.False(GameInputManager.skipping);
        s.input.isControllable = false;
        s.input.OnSkip(new InputValue(1f));
        Assert.True(GameInputManager.skipping);
        s.input.OnClick(new InputValue(1f));
        Assert.True(GameInputManager.clicking);

        // While paused, move and action input are dropped.
        s.input.OnPause();
        s.input.OnMove(new InputValue(new Vector2(0, 1)));
        s.input.OnAction(new InputValue(1f));
        Assert.Equal(Vector2.zero, s.input.input);
        Assert.False(GameInputManager.actionButtonDown);

        // At 0 HP the first OnPause leaves the game unpaused, and the second does not pause it.
        s.hero.parameters.currentHP = 0;
        s.input.OnPause();
        Assert.False(PauseMenu.paused);
        s.input.OnPause();
        Assert.False(PauseMenu.paused);
    }

    [Fact]
    public void J36_Pause()
    {
        Engine.Run(0.5f);
        var black = UIObjectsContainer.main.Pause.pauseBlack;
        // After 2 s of pause: time scale 0, the black overlay fully shown and the cursor free.
        // Time.time and the hero do not move despite input.
        s.input.OnPause();
        Engine.Run(2);
        Assert.Equal(0, Time.timeScale);
        Assert.True(black.alpha > 0.99f);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        float time = Time.time;
        Move(0, 1, 1);
        Assert.Equal(time, Time.time);
        Assert.Equal(0, Hero.z);

        // Unpausing restores time scale, overlay and cursor lock within 2 s.
        s.input.OnPause();
        Engine.Run(2);
        Assert.Equal(1, Time.timeScale);
        Assert.True(black.alpha < 0.01f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void PauseLogKeepsItsTail()
    {
        Engine.Step(Frame);
        // "%y" is expected to appear as Hero, and a line with no speaker gets no name heading.
        PauseMenu.AddToLog("Hello", "%y");
        PauseMenu.AddToLog("Hi");
        Assert.Equal("\n\n<i>Hero:</i>\nHello\n\nHi", PauseMenu.log);
        for (int i = 0; i < 40; i++)
        {
            PauseMenu.AddToLog(new string('x', 50), "Ada");
        }
        // The forty 50-character lines push the log past its limit, so the oldest text, Hello
        // included, is dropped and the length stays between 1450 and 1600.
        Assert.InRange(PauseMenu.log.Length, 1450, 1600);
        Assert.DoesNotContain("Hello", PauseMenu.log);
        Assert.EndsWith("<i>Ada:</i>\n" + new string('x', 50), PauseMenu.log);
        for (int i = 0; i < 60; i++)
        {
            PauseMenu.AddToLog(new string('y', 50));
        }
        Assert.InRange(PauseMenu.log.Length, 1450, 1600);
        Assert.DoesNotContain("x", PauseMenu.log);
    }

    [Fact]
    public void J37_HUD()
    {
        Engine.Step(Frame);
        var ui = UIObjectsContainer.main;
        // The startup fade begins opaque with no GUILayout labels, and it is switched off within 5
        // s.
        Assert.Equal(1, ui.StartupFade.color.a);
        Assert.Empty(GUILayout.labels);
        Engine.Run(5);
        Assert.False(ui.StartupFade.gameObject.activeSelf);

        // At 0 HP the game-over menu opens in slowed time, with the second button hidden at first.
        // A second later every button shows, the first cannot be pressed and the second is
        // selected.
        s.hero.parameters.currentHP = 0;
        Engine.Run(0.5f);
        Assert.True(ui.GameOverMenu.activeSelf);
        Assert.InRange(Time.timeScale, 0.01f, 0.2f);
        Assert.False(ui.GameOverButtons[1].gameObject.activeSelf);
        Engine.Run(1);
        Assert.True(ui.GameOverImages[0].color.a >= 0.9f);
        Assert.True(ui.GameOverButtons.All(b => b.gameObject.activeSelf));
        Assert.False(ui.GameOverButtons[0].interactable);
        Assert.Same(ui.GameOverButtons[1].gameObject, ui.EventSystem.currentSelectedGameObject);
    }

    [Fact]
    public void HudShowsFpsAndHidesClicksFromSettings()
    {
        // With these settings the FPS label shows, and the UI module's left click is cleared.
        // Unhiding the cursor puts back the reference from the Canvas prefab.
        PlayerPrefs.SetInt("ShowFPS", 1);
        PlayerPrefs.SetInt("HiddenCursor", 1);
        var click = new InputActionReference();
        Resources.Load<GameObject>("Canvas").GetComponent<UIObjectsContainer>().input.leftClick = click;
        Engine.Step(Frame);
        Assert.Equal(new[] { "  60 FPS" }, GUILayout.labels);
        InputSystemUIInputModule input = UIObjectsContainer.main.input;
        Assert.Null(input.leftClick);

        UIObjectsContainer.hiddenCursor = false;
        Engine.Step(Frame);
        Assert.Same(click, input.leftClick);
    }

    [Fact]
    public void MenuSoundsKeepApartAndPopupShows()
    {
        Engine.Run(0.2f);
        var ui = UIObjectsContainer.main;
        ui.ActionSound = Clip("Action");
        ui.MenuMoveSound = Clip("Move");
        ui.PauseSound = Clip("Pause");
        // In this first burst only one action sound plays and the move sound plays none. After 0.2
        // s more, both move calls play, and a second action sound starts beside the first.
        UIObjectsContainer.PlayActionSound();
        UIObjectsContainer.PlayActionSound();
        UIObjectsContainer.PlayMenuMoveSound();
        UIObjectsContainer.PlayPauseSound();
        Assert.Equal(1, Playing(ui.ActionSound));
        Assert.Equal(0, Playing(ui.MenuMoveSound));
        Assert.Equal(1, Playing(ui.PauseSound));
        Engine.Run(0.2f);
        UIObjectsContainer.PlayMenuMoveSound();
        UIObjectsContainer.PlayMenuMoveSound();
        UIObjectsContainer.PlayActionSound();
        Assert.Equal(2, Playing(ui.MenuMoveSound));
        Assert.Equal(2, Playing(ui.ActionSound));

        // The popup is parented to the canvas, its title is upper-cased and its clip starts
        // playing.
        var popup = UIObjectsContainer.ShowPopup("Find Ada", "New objective", ui.PauseSound);
        Assert.Same(ui.transform, popup.transform.parent);
        Assert.Equal("NEW OBJECTIVE", popup.GetComponent<UIMessage>().title);
        Assert.Equal(2, Playing(ui.PauseSound));
    }

    [Fact]
    public void J38_MainMenu()
    {
        var menu = new GameObject("Menu").AddComponent<MainMenu>();
        menu.canvasGroup = menu.gameObject.AddComponent<CanvasGroup>();
        // The menu stays hidden for 0.9 s, is partly faded in 0.3 s later, and is fully shown
        // after 3 s more.
        Engine.Run(0.9f);
        Assert.Equal(0, menu.canvasGroup.alpha);
        Engine.Run(0.3f);
        Assert.InRange(menu.canvasGroup.alpha, 0.01f, 0.9f);
        Engine.Run(3);
        Assert.True(menu.canvasGroup.alpha >= 0.99f);
    }

    [Fact]
    public void J39_CursorImage()
    {
        var cursor = new GameObject("Cursor").AddComponent<CursorWorkaround>();
        cursor.lockedCursor = new Texture2D(32, 32);
        cursor.unlockedCursor = new Texture2D(32, 32);
        // The first frame shows the unlocked texture and the second the locked one; pausing
        // switches back within two frames.
        Engine.Step(Frame);
        Assert.Same(cursor.unlockedCursor, Cursor.currentTexture);
        Engine.Step(Frame);
        Assert.Same(cursor.lockedCursor, Cursor.currentTexture);
        s.input.OnPause();
        Engine.Run(2 * Frame);
        Assert.Same(cursor.unlockedCursor, Cursor.currentTexture);

        s.input.OnPause();
        // With no unlocked texture set, pausing leaves the cursor with no texture at all.
        cursor.unlockedCursor = null;
        Engine.Run(0.1f);
        s.input.OnPause();
        Engine.Run(2 * Frame);
        Assert.Null(Cursor.currentTexture);
    }

    [Fact]
    public void J41_Water()
    {
        // The surface is at y 1 ahead of the hero. The swimming hero floats swimHeight plus 0.075
        // below it and moves at speed 2.
        var water = new GameObject("Water").AddComponent<WaterTrigger>();
        water.transform.position = new Vector3(0, 1, 12);
        s.input.OnRun(new InputValue(1f));
        Move(0, 1, 3);
        Assert.True(s.hero.swimming);
        Assert.True(s.hero.GetComponent<Animator>().GetBool("Swimming"));
        Assert.Equal(1, water.height);
        Assert.Equal(1 - s.hero.swimHeight - 0.075f, Hero.y, 2);
        Assert.True(Hero.z > 3);
        Engine.Run(1);
        Assert.Equal(2, Speed, 1);
        // Releasing the stick stops the hero in the water.
        Move(0, 0, 2);
        float z = Hero.z;
        Engine.Run(1);
        Assert.Equal(z, Hero.z, 1);
    }

    [Fact]
    public void WaterInsideIsStrictAndItsSurfaceIsSetAtStart()
    {
        var water = new GameObject("Water").AddComponent<WaterTrigger>();
        // The default water's surface height is 0 at start. It counts points under 10 from the
        // centre in x and z and between 0 and -4 in y, with the edges left out.
        Engine.Step(Frame);
        Assert.Equal(0, water.height);
        Assert.True(water.Inside(new Vector3(9.9f, -3.9f, -9.9f)));
        Assert.False(water.Inside(new Vector3(0, 0, 0)));
        Assert.False(water.Inside(new Vector3(10, -1, 0)));
        // Inside follows the moved transform, but height keeps the value set at start.
        water.transform.position = new Vector3(0, 5, 0);
        Assert.Equal(0, water.height);
        Assert.True(water.Inside(new Vector3(0, 4, 0)));
        // With canSwim off, Inside reports false for the same point.
        water.canSwim = false;
        Assert.False(water.Inside(new Vector3(0, 4, 0)));
    }
}
