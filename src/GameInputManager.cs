/*
 * Receives Input System callbacks in the On<Action> message form. It either stores the values in
 * fields and static flags that other components read, or passes them on to the camera's
 * MouseOrbit, the UI choice selector, the controller and the pause flag. Awake registers the
 * instance in main and clears the static flags, and OnDestroy clears them again. actionButtonDown
 * is a one-shot: OnAction sets it on a press edge, and Update clears it shortly afterwards.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GameInputManager : MonoBehaviour {

    public bool walking = false;

    public bool running = false;

    public bool jumping = false;

    public float accelerate = 0;
    public float decelerate = 0;
    public float rollRight = 0;
    public float rollLeft = 0;
    public bool escaping = false;

    [HideInInspector]
    public static GameInputManager main;

    /// <summary>
    /// Held state of the action button, kept so OnAction can detect the not-held to held
    /// transition.
    /// </summary>
    public static bool pressingActionButton = false;

    public static bool actionButtonDown = false;
    private float actionButtonDownTime = 0;

    public bool isControllable = true;

    public Vector2 input = Vector2.zero;

    public static bool skipping = false;

    public static bool clicking = false;

    MouseOrbit mo;

    void Awake () {
        main = this;
        ResetStaticVars();
        mo = Camera.main.GetComponent<MouseOrbit>();
    }

    void Update() {
        // Clears the one-shot once more than 1.5 unscaled frame times have passed since the press,
        // so readers see it for about one frame whatever the time scale. At 60 fps the threshold
        // is about 0.025 s.
        if (actionButtonDown && Mathf.Abs(Time.unscaledTime - actionButtonDownTime) > Time.unscaledDeltaTime * 1.5f)
            actionButtonDown = false;
    }

    public void OnDestroy() {
        main = null;
        ResetStaticVars();
    }

    void ResetStaticVars() {
        pressingActionButton = false;
        actionButtonDown = false;
        skipping = false;
        clicking = false;
    }

    public void OnMove(InputValue  value) {
        if (!PauseMenu.paused) {
            input = value.Get<Vector2>();
            // Caps the length at 1 so that diagonals are not faster, while smaller analog values
            // pass through unchanged.
            if (input.magnitude > 1)
                input = input.normalized;
            if (UIObjectsContainer.main != null)
                UIObjectsContainer.main.ChoiceSelector.UpdateMoveInput(input);
        } else
            input = Vector2.zero;
    }

    public void OnMenuMove(InputValue value) {
        Vector2 input = value.Get<Vector2>();
        if (input.magnitude > 1)
            input = input.normalized;
        if (UIObjectsContainer.main != null)
            UIObjectsContainer.main.ChoiceSelector.UpdateMenuInput(input);
    }

    public void OnRun(InputValue value) {
        running = value.Get<float>() > 0.5;
    }

    public void OnAction(InputValue value) {

        bool down = value.Get<float>() > 0.5;

        // Only a fresh press outside the pause menu sets the one-shot. Releases and repeated held
        // values clear it.
        if (!pressingActionButton && down && !PauseMenu.paused) {
            actionButtonDown = true;
            actionButtonDownTime = Time.unscaledTime;
        } else
            actionButtonDown = false;

        pressingActionButton = down;
    }

    public void OnSkip(InputValue value) {
        // Skip registers only while isControllable is false.
        skipping = value.Get<float>() > 0.5 && !isControllable;
    }

    public void OnClick(InputValue value) {
        clicking = value.Get<float>() > 0.5;
    }

    public void OnWalk(InputValue value) {
        walking = value.Get<float>() > 0.5;
    }

    public void OnLook(InputValue value) {
        Vector3 input = value.Get<Vector2>();
        if (mo != null)
            mo.ReceiveInput(input);
    }

    public void OnCancel() {
    }
    public void OnJump() {
        if (ThirdPersonController.main != null)
            ThirdPersonController.main.DoJump();
    }
    public void OnPause() {
        // Expects ThirdPersonController.main and its entity to be set. Pausing toggles only while
        // HP is above zero, and at zero HP it forces the game unpaused.
        if (ThirdPersonController.main.entity.parameters.currentHP > 0)
            PauseMenu.paused = !PauseMenu.paused;
        else
            PauseMenu.paused = false;
    }
    public void OnAccelerate(InputValue value) {
        accelerate = value.Get<float>();
    }
    public void OnDecelerate(InputValue value) {
        decelerate = value.Get<float>();
    }
    public void OnRollRight(InputValue value) {
        rollRight = value.Get<float>();
    }
    public void OnRollLeft(InputValue value) {
        rollLeft = value.Get<float>();
    }
}
