/*
 * Holds the scene's shared UI references behind a static main instance, which Awake sets and
 * OnDestroy clears, so the static helpers can reach them. Each frame, Update fades out the startup
 * cover and swaps the UI module's mouse-click actions off or back when hiddenCursor changes. It
 * also refreshes an empty party, fades the interaction hint in or out for the faced interactor,
 * and runs the game-over sequence once the player's HP reaches zero. The sound helpers share
 * lastSubmitTime as a 0.1 second gate. Scene changes store the target in
 * GlobalVariables.main.nextLevel before a coroutine fades to black, resets pause and time state,
 * and loads that scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;
using CombatSystem;

public class UIObjectsContainer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; ChangeScene and ShowPopup dereference it without
    /// checking, so they expect a live instance in the loaded scene.
    /// </summary>
    public static UIObjectsContainer main;
    public GameObject UIDialogue;
    public ChoiceSelector ChoiceSelector;
    public GameObject Fade;
    public GameObject LetterboxTopBlack, LetterboxBottomBlack;
    public AudioClip ActionSound, MenuMoveSound, CancelSound, PauseSound, ChangeTabSound;
    public EventSystem EventSystem;
    /// <summary>
    /// Unscaled time of the last action, cancel, pause or tab sound; all helpers but PlayPauseSound
    /// skip playing within 0.1 s of it.
    /// </summary>
    static float lastSubmitTime;
    public RectTransform ScrollBarFill;
    public RawImage[] GameOverImages;
    public Button[] GameOverButtons;
    public GameObject GameOverMenu;
    public PauseMenu Pause;
    public GameObject Map;
    /// <summary>
    /// Loaded from PlayerPrefs in Awake; Update compares hiddenCursor against oldHiddenCursor so a
    /// change is applied once, not every frame.
    /// </summary>
    public static bool showFPS, hiddenCursor;
    bool oldHiddenCursor;
    /// <summary>
    /// The UI module's own click actions, cached the first time the cursor setting changes so they
    /// can be put back after being cleared.
    /// </summary>
    InputActionReference lc, mc, rc;
    public Gradient fpsColor;
    public RawImage StartupFade;
    public InputSystemUIInputModule input;
    int keepScrolling;
    float scrollingTime;
    public CanvasGroup messageBox;
    public UnityEngine.UI.Text messageBoxTitle, messageBoxText;
    public RawImage messageBoxImage;
    public GameObject popupPrefab;
    public AudioClip popupSound;
    public CanvasGroup interactionTypeContainer;
    public UnityEngine.UI.Text interactionTypeText;
    /// <summary>
    /// True once the hint label has been filled; reset whenever nothing interactable is faced, so
    /// the label is translated again on the next approach.
    /// </summary>
    bool interactionTypeShown;
    /// <summary>
    /// Starts at 60 so the smoothed readout does not climb from zero on the first frames.
    /// </summary>
    float currentFPS = 60;
    GUIStyle guiStyle = new GUIStyle();

    void Awake()
    {
        main = this;

        if (StartupFade != null)
        {
            // The cover is only forced opaque right after a level load; Update then fades it away.
            if (Time.timeSinceLevelLoad < 2)
            {
                StartupFade.gameObject.SetActive(true);
                StartupFade.color = new Color(StartupFade.color.r, StartupFade.color.g, StartupFade.color.b, 1);
            }
        }

        // Both flags are stored as ints where 1 means on; a missing key reads as 0, off.
        showFPS = PlayerPrefs.GetInt("ShowFPS", 0) == 1;
        hiddenCursor = PlayerPrefs.GetInt("HiddenCursor", 0) == 1;
    }

    void Start()
    {
        // Called before GlobalVariables.main is used, the same order ChangeScene keeps.
        ScriptedScene.CheckForGlobalVariables();
        GlobalVariables.main.UpdateParty();
    }

    void Update()
    {
        if (StartupFade != null)
        {
            // Waits 0.1 s after load, then eases alpha toward 0 on unscaled time so it also fades
            // while time is stopped; at 60 FPS each frame keeps about 59/60 of alpha, so 1 falls
            // to roughly 0.37 in a second. The lerp never reaches zero, hence the switch-off at
            // 0.02.
            if (StartupFade.gameObject.activeInHierarchy && StartupFade.color.a > 0.02f && Time.timeSinceLevelLoad > .1f)
            {
                StartupFade.color = new Color(StartupFade.color.r, StartupFade.color.g, StartupFade.color.b, Mathf.Lerp(StartupFade.color.a, 0, Time.unscaledDeltaTime * 1f));
                if (StartupFade.color.a <= 0.02f)
                {
                    StartupFade.gameObject.SetActive(false);
                }
            }
        }

        // Clearing the module's click actions stops mouse clicks from driving the UI while the
        // cursor is hidden; the cached references restore them.
        if (hiddenCursor != oldHiddenCursor)
        {
            // Caching must happen before the first clear, since afterwards the module would only
            // give back null.
            if (lc == null) lc = input.leftClick;
            if (mc == null) mc = input.middleClick;
            if (rc == null) rc = input.rightClick;

            if (hiddenCursor)
            {
                input.leftClick = null;
                input.middleClick = null;
                input.rightClick = null;
            }
            else
            {
                input.leftClick = lc;
                input.middleClick = mc;
                input.rightClick = rc;
            }
            oldHiddenCursor = hiddenCursor;
        }

        // Retried every frame for as long as the party list is missing or empty.
        if (GlobalVariables.main.party == null || GlobalVariables.main.party.Count == 0)
        {
            GlobalVariables.main.UpdateParty();
        }

        if (interactionTypeContainer != null)
        {
            if (InteractiveTrigger.lastFacingInteractor != null && InteractiveTrigger.lastFacingInteractor.interactable)
            {
                if (!interactionTypeShown)
                {
                    // The label is translated only on the frame the hint first appears, not every
                    // frame it stays visible.
                    interactionTypeText.text = GlobalVariables.Translate(InteractiveTrigger.lastFacingInteractor.interactionName);
                    interactionTypeShown = true;
                }

                // Eases at rate 12 per unscaled second and snaps to exactly 1 above 0.95, because
                // the lerp alone only approaches 1; the hide branch mirrors this at 0.05.
                if (interactionTypeContainer.alpha < 0.95f)
                {
                    interactionTypeContainer.alpha = Mathf.Lerp(interactionTypeContainer.alpha, 1, Time.unscaledDeltaTime * 12);
                }
                else if (interactionTypeContainer.alpha != 1)
                {
                    interactionTypeContainer.alpha = 1;
                }
            }
            else
            {
                interactionTypeShown = false;
                if (interactionTypeContainer.alpha > 0.05f)
                {
                    interactionTypeContainer.alpha = Mathf.Lerp(interactionTypeContainer.alpha, 0, Time.unscaledDeltaTime * 12);
                }
                else if (interactionTypeContainer.alpha != 0)
                {
                    interactionTypeContainer.alpha = 0;
                }
            }
        }

        Entity entity = null;
        if (ThirdPersonController.main != null)
            entity = ThirdPersonController.main.entity;
        if (entity != null && entity.parameters.currentHP <= 0)
        {
            // Time scale eases toward 0 using unscaled delta, so the slowdown keeps going even as
            // scaled time stops.
            Time.timeScale = Mathf.Lerp(Time.timeScale, 0, Time.unscaledDeltaTime * 5);
            
            if (!main.GameOverMenu.active)
            {
                main.GameOverMenu.SetActive(true);
            }

            if (GameOverImages == null)
                GameOverImages = main.GameOverImages;

            if (GameOverButtons == null)
                GameOverButtons = main.GameOverButtons;

            // Image 0 fades in quickly (rate 2) toward full opacity; every other image creeps
            // (rate 0.2) toward 0.8.
            for (int i = 0; i < GameOverImages.Length; i++)
            {
                if (i == 0)
                {
                    GameOverImages[i].color = new Color(GameOverImages[i].color.r, GameOverImages[i].color.g, GameOverImages[i].color.b, Mathf.Lerp(GameOverImages[i].color.a, 1, Time.unscaledDeltaTime * 2));
                }
                else
                {
                    GameOverImages[i].color = new Color(GameOverImages[i].color.r, GameOverImages[i].color.g, GameOverImages[i].color.b, Mathf.Lerp(GameOverImages[i].color.a, 0.8f, Time.unscaledDeltaTime * 0.2f));
                }
            }

            bool found = false;
            // Buttons appear once image 0 passes 0.9. Each inactive button is activated once:
            // button 0 is shown but not interactable, and the first other button activated that
            // frame takes the selection and a default-constructed Navigation.
            if (GameOverImages[0].color.a >= 0.9f)
            {
                for (int i = 0; i < GameOverButtons.Length; i++)
                {
                    if (!GameOverButtons[i].gameObject.activeInHierarchy)
                    {
                        GameOverButtons[i].gameObject.SetActive(true);
                        if (i > 0)
                        {
                            GameOverButtons[i].interactable = true;
                            if (!found)
                            {
                                EventSystem.SetSelectedGameObject(GameOverButtons[i].gameObject);
                                GameOverButtons[i].OnSelect(null);
                                if (i > 0)
                                    GameOverButtons[i].navigation = new Navigation();
                                found = true;
                            }
                        }
                        else
                            GameOverButtons[i].interactable = false;
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        main = null;
    }

    public static void PlayMenuMoveSound()
    {
        // Only checks the gate and never updates lastSubmitTime, so cursor moves cannot hold back
        // confirm sounds.
        if (main != null && main.MenuMoveSound != null && Time.unscaledTime - lastSubmitTime > 0.1f)
        {
            ScriptedScene.PlayClipAtPoint(main.MenuMoveSound, Camera.main.transform, true, 1);
        }
    }

    public static void PlayActionSound()
    {
        if (main != null && main.ActionSound != null && Time.unscaledTime - lastSubmitTime > 0.1f)
        {
            ScriptedScene.PlayClipAtPoint(main.ActionSound, Camera.main.transform, true, 1);
            lastSubmitTime = Time.unscaledTime;
        }
    }

    public static void PlayCancelSound()
    {
        if (main != null && main.CancelSound != null && Time.unscaledTime - lastSubmitTime > 0.1f)
        {
            ScriptedScene.PlayClipAtPoint(main.CancelSound, Camera.main.transform, true, 1);
            lastSubmitTime = Time.unscaledTime;
        }
    }

    public static void PlayPauseSound()
    {
        // Plays whenever a clip is set, ignoring the gate, but still restarts it so a sound right
        // after pausing is held back.
        if (main != null && main.PauseSound != null)
        {
            ScriptedScene.PlayClipAtPoint(main.PauseSound, Camera.main.transform, true, 1);
            lastSubmitTime = Time.unscaledTime;
        }
    }

    public static void PlayTabSound()
    {
        if (main != null && main.ChangeTabSound != null && Time.unscaledTime - lastSubmitTime > 0.1f)
        {
            ScriptedScene.PlayClipAtPoint(main.ChangeTabSound, Camera.main.transform, true, 1);
            lastSubmitTime = Time.unscaledTime;
        }
    }

    public void OnGUI()
    {
        if (showFPS && fpsColor != null)
        {
            // For example, a 0.016 s frame gives frameRate = 62.5; the slow lerp smooths the
            // readout, and a zero delta adds a zero sample instead of dividing by zero.
            float frameTime = Time.unscaledDeltaTime, frameRate = 0;
            if (frameTime != 0)
            {
                frameRate = 1 / frameTime;
            }
            currentFPS = Mathf.Lerp(currentFPS, frameRate, Time.unscaledDeltaTime * 0.5f);
            // The gradient is sampled at fps/100, so 0 to 100 FPS spans it from start to end.
            guiStyle.normal.textColor = fpsColor.Evaluate(currentFPS / 100);
            // Font scales with screen height against a 720-pixel base: 13 at 720, 19.5 rounded to
            // 20 at 1080.
            guiStyle.fontSize = Mathf.RoundToInt(13 * (Screen.height / 720f));
            GUILayout.Label("  " + currentFPS.ToString("#,##0 FPS"), guiStyle);
        }
    }

    /// <summary>
    /// Follows the static overload's flow without an action to complete, and skips its
    /// CheckForCanvas call, though the coroutine makes one.
    /// </summary>
    public void ChangeScene(string name)
    {
        SceneEvent.loading = true;
        ScriptedScene.CheckForGlobalVariables();
        GlobalVariables.main.nextLevel = name;
        // The cast selects the coroutine overload; a bare null would also fit the string overload.
        main.StartCoroutine(main.ChangeScene((SceneEvent.Action)null));
    }

    public static void ChangeScene(string name, SceneEvent.Action a = null)
    {
        SceneEvent.loading = true;
        ScriptedScene.CheckForCanvas();
        ScriptedScene.CheckForGlobalVariables();

        GlobalVariables.main.nextLevel = name;

        if (a != null)
        {
            main.StartCoroutine(main.ChangeScene(a));
            return;
        }
        
        main.StartCoroutine(main.ChangeScene((SceneEvent.Action)null));
    }

    /// <summary>
    /// Mutes music, fades to black over 3.5 unscaled seconds, resets cursor lock, time scale, pause
    /// flag and scene statics, then loads nextLevel and marks the action completed. For example,
    /// after 1.75 s t is 0.5.
    /// </summary>
    public IEnumerator ChangeScene(SceneEvent.Action a = null)
    {
        ScriptedScene.CheckForCanvas();

        GameObject obj = main.Fade;

        RawImage fi = obj.GetComponent<RawImage>();

        float oldVolume = MusicManager.main.musicVolume;
        MusicManager.main.musicVolume = 0;

        GlobalVariables model;
        float time = 0;
        while (time < 3.5f)
        {
            time += Time.unscaledDeltaTime;

            float t = time / 3.5f;
            // Alpha never drops below what the fade image already shows, so an already darker
            // screen does not briefly lighten.
            if (fi.color.a > t) t = fi.color.a;

            fi.color = new Color(0, 0, 0, t);

            yield return null;
        }
        fi.color = new Color(0, 0, 0, 1);

        model = GlobalVariables.main;

        if (a != null)
        {
            // Only when an action was passed in does every saved entity get replacePosRot cleared.
            foreach (KeyValuePair<string, Entity.Parameters> entity in model.savedEntities)
            {
                entity.Value.replacePosRot = false;
            }
        }

        Cursor.lockState = CursorLockMode.None;

        Time.timeScale = 1;

        PauseMenu.paused = false;

        SceneEvent.ResetStaticVars();

        // The objective survives only when the next scene is objectiveScene; saving is re-enabled
        // for any scene other than saveDeactivationScene.
        if (!model.nextLevel.Equals(model.objectiveScene))
        {
            model.ResetObjective();
        }

        if (!model.nextLevel.Equals(model.saveDeactivationScene))
        {
            model.canSave = true;
        }
        
        // LoadScene finishes on the next frame, so completed is set while the old scene is still
        // running.
        SceneManager.LoadScene(model.nextLevel);

        if(a != null)
            a.completed = true;
    }

    /// <summary>
    /// The sound falls back to popupSound when none is passed. The popup is parented under this
    /// container; its title is translated and uppercased while text is used as given, and the
    /// instance is returned even when it has no UIMessage.
    /// </summary>
    public static GameObject ShowPopup(string text, string title = "", AudioClip sound = null)
    {
        ScriptedScene.CheckForCanvas();
        
        if (sound != null)
        {
            ScriptedScene.PlayClipAtPoint(sound, Camera.main.transform.position, true, 1);
        }
        else if(main.popupSound != null)
        {
            ScriptedScene.PlayClipAtPoint(main.popupSound, Camera.main.transform.position, true, 1);
        }

        GameObject obj = GameObject.Instantiate(main.popupPrefab, main.transform);

        UIMessage message = obj.GetComponent<UIMessage>();

        if (message != null)
        {
            message.title = GlobalVariables.Translate(title).ToUpper();
            message.text = text;
        }

        return obj;
    }
}
