/*
 * Builds, in code, the objects a scene would hold, for a driver to step through the engine and
 * inspect. Build first registers the global-variables and HUD prefabs with Resources, then creates
 * the camera, input manager, ground and two characters, and hands them back as fields. The hero
 * gets the third-person controller and is what the orbit camera follows. Ada gets an NPCEvent
 * whose actions sit in list order: a dialogue line, then a variable set. AddCanvasPrefab fills the
 * UIObjectsContainer fields with children built by Child and starts most overlays hidden or
 * transparent.
 */
using CombatSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// The example's scene, built in code as the Unity editor would hold it (the host's part): the prefabs that
/// the scripts load from Resources, the main camera, the input manager, the ground, the player "Hero" and
/// the NPC "Ada", who says one line and sets variable 1 to 42.
/// </summary>
public class ExampleScene
{
    public Camera camera;
    public GameInputManager input;
    public Entity hero, ada;
    public ThirdPersonController player;
    public NPCEvent talk;

    /// <summary>
    /// Used by the dialogue action and by any check of the shown line, so the two cannot drift
    /// apart.
    /// </summary>
    public const string AdaLine = "Welcome to the valley, traveller.";

    public static ExampleScene Build()
    {
        AddGlobalVariablesPrefab();
        AddCanvasPrefab();
        var scene = new ExampleScene();
        var cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        // Head height 1.5 and 3 back along -z is the same height as the hero's head bone and the
        // same 3 units as orbit.distance below.
        cameraObject.transform.position = new Vector3(0, 1.5f, -3);
        cameraObject.AddComponent<AudioSource>();
        cameraObject.AddComponent<MusicManager>();
        var orbit = cameraObject.AddComponent<MouseOrbit>();
        scene.camera = cameraObject.GetComponent<Camera>();
        scene.input = new GameObject("GameInputManager").AddComponent<GameInputManager>();
        // Size is the full extent, so this 50 by 1 by 50 box centred at y -0.5 has its top face at
        // y 0, where the characters are placed.
        AddBox("Ground", new Vector3(0, -0.5f, 0), new Vector3(50, 1, 50));

        scene.hero = AddCharacter("Hero", Vector3.zero, 0);
        scene.hero.team = "A";
        scene.player = scene.hero.gameObject.AddComponent<ThirdPersonController>();
        orbit.target = scene.hero.head;
        orbit.controller = scene.player;
        orbit.distance = 3;

        // Yaw 180 turns Ada's forward from +z to -z, so from z 5 she faces the hero at the origin.
        scene.ada = AddCharacter("Ada", new Vector3(0, 0, 5), 180);
        scene.talk = scene.ada.gameObject.AddComponent<NPCEvent>();
        // entity1 is the speaker and tempString1 the line; this action is added first, so it comes
        // before the variable set in the list.
        scene.talk.actions.Add(new SceneEvent.Action(scene.talk) { type = SceneEvent.Action.types.dialogue, entity1 = scene.ada, tempString1 = AdaLine });
        // intValue1 is the variable's index and intValue2 its new value.
        scene.talk.actions.Add(new SceneEvent.Action(scene.talk) { type = SceneEvent.Action.types.set_variable, intValue1 = 1, intValue2 = 42 });
        return scene;
    }

    public static BoxCollider AddBox(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = position;
        box.size = size;
        return box;
    }

    /// <summary>A character with the capsule that Entity.Initialize would give it and a head bone "neck03".</summary>
    public static Entity AddCharacter(string name, Vector3 position, float yaw)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        var entity = go.AddComponent<Entity>();
        entity.charName = name;
        var capsule = go.AddComponent<CharacterController>();
        // Centre 0.65 and height 1.2 make the capsule span y 0.05 to 1.25 above the object, so a
        // character placed at y 0 starts just clear of the ground's top face.
        capsule.center = new Vector3(0, 0.65f, 0);
        capsule.radius = 0.25f;
        capsule.height = 1.2f;
        // Child parents the bone at local zero; the next line lifts it to 1.5, above the capsule's
        // top at 1.25.
        entity.head = Child(go, "neck03").transform;
        entity.head.localPosition = new Vector3(0, 1.5f, 0);
        return entity;
    }

    public static GameObject AddGlobalVariablesPrefab()
    {
        // Created as an ordinary object and then registered, so a Resources lookup of
        // "StartGlobalVariables" gives this same object.
        var prefab = new GameObject("StartGlobalVariables");
        prefab.AddComponent<GlobalVariables>();
        Resources.Add("StartGlobalVariables", prefab);
        return prefab;
    }

    /// <summary>The HUD prefab "Canvas", with every part that UIObjectsContainer and SceneEvent look up.</summary>
    public static GameObject AddCanvasPrefab()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var ui = canvas.AddComponent<UIObjectsContainer>();

        ui.UIDialogue = Child(canvas, "UIDialogue");
        Child(ui.UIDialogue, "Text").AddComponent<Text>();
        Child(ui.UIDialogue, "Name").AddComponent<Text>();
        Child(ui.UIDialogue, "Divider").AddComponent<RawImage>();
        Child(ui.UIDialogue, "Enter").AddComponent<RawImage>();

        var selector = Child(canvas, "ChoiceSelector");
        ui.ChoiceSelector = selector.AddComponent<ChoiceSelector>();
        // images[i] and texts[i] come from the child named Answer i, so index and child name agree
        // for all four slots.
        ui.ChoiceSelector.images = new Image[4];
        ui.ChoiceSelector.texts = new Text[4];
        for (int i = 0; i < 4; i++)
        {
            var answer = Child(selector, "Answer" + i);
            ui.ChoiceSelector.images[i] = answer.AddComponent<Image>();
            ui.ChoiceSelector.texts[i] = Child(answer, "Text").AddComponent<Text>();
        }
        // Only the component is switched off; the selector's objects stay active.
        ui.ChoiceSelector.enabled = false;

        ui.Fade = Child(canvas, "Fade");
        ui.Fade.AddComponent<RawImage>().color = new Color(0, 0, 0, 0);
        ui.LetterboxTopBlack = Child(canvas, "LetterboxTopBlack");
        ui.LetterboxBottomBlack = Child(canvas, "LetterboxBottomBlack");
        // A y scale of 0 flattens both bars, so the letterbox starts closed.
        ui.LetterboxTopBlack.transform.localScale = new Vector3(1, 0, 1);
        ui.LetterboxBottomBlack.transform.localScale = new Vector3(1, 0, 1);

        var box = Child(canvas, "MessageBox");
        ui.messageBox = box.AddComponent<CanvasGroup>();
        ui.messageBox.alpha = 0;
        ui.messageBoxTitle = Child(box, "Title").AddComponent<Text>();
        ui.messageBoxText = Child(box, "Text").AddComponent<Text>();
        ui.messageBoxImage = Child(box, "Image").AddComponent<RawImage>();
        // Hidden two ways: alpha 0 on its CanvasGroup and the object set inactive.
        box.SetActive(false);

        // Not parented to the canvas: the popup is its own prefab under "UIMessage", and
        // popupPrefab points at that same object.
        var popup = new GameObject("UIMessage", typeof(RectTransform));
        var message = popup.AddComponent<UIMessage>();
        message.background = popup.AddComponent<CanvasGroup>();
        message.titleRenderer = Child(popup, "Title").AddComponent<Text>();
        message.textRenderer = Child(popup, "Text").AddComponent<Text>();
        Resources.Add("UIMessage", popup);
        ui.popupPrefab = popup;

        var prompt = Child(canvas, "InteractionType");
        ui.interactionTypeContainer = prompt.AddComponent<CanvasGroup>();
        ui.interactionTypeContainer.alpha = 0;
        ui.interactionTypeText = Child(prompt, "Text").AddComponent<Text>();

        ui.GameOverMenu = Child(canvas, "GameOverMenu");
        // Two transparent images and three inactive buttons, under a menu that is itself inactive.
        ui.GameOverImages = new RawImage[2];
        for (int i = 0; i < 2; i++)
        {
            ui.GameOverImages[i] = Child(ui.GameOverMenu, "Image" + i).AddComponent<RawImage>();
            ui.GameOverImages[i].color = new Color(0, 0, 0, 0);
        }
        ui.GameOverButtons = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            ui.GameOverButtons[i] = Child(ui.GameOverMenu, "Button" + i).AddComponent<Button>();
            ui.GameOverButtons[i].gameObject.SetActive(false);
        }
        ui.GameOverMenu.SetActive(false);

        var events = Child(canvas, "EventSystem");
        ui.EventSystem = events.AddComponent<EventSystem>();
        ui.input = events.AddComponent<InputSystemUIInputModule>();

        var pause = Child(canvas, "Pause");
        ui.Pause = pause.AddComponent<PauseMenu>();
        ui.Pause.pauseBlack = Child(pause, "Black").AddComponent<CanvasGroup>();
        ui.Pause.pauseBlack.alpha = 0;

        ui.StartupFade = Child(canvas, "StartupFade").AddComponent<RawImage>();
        // The one overlay that starts opaque black.
        ui.StartupFade.color = Color.black;

        // Registered last, once every child and field is in place.
        Resources.Add("Canvas", canvas);
        return canvas;
    }

    static GameObject Child(GameObject parent, string name)
    {
        // Setting localPosition after SetParent puts each piece at its parent's origin, wherever
        // the parent is.
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = Vector3.zero;
        return child;
    }
}
