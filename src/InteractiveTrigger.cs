/*
 * A SceneEvent that starts when the player is close to it, looks toward it and presses the action
 * button. Every frame, Update clears interactable and then checks the distance from the player (or
 * from the camera when there is no controller), the angle window around the trigger's forward, the
 * facing angle and the inherited conditions. Of all registered triggers, only one whose facing
 * angle is strictly smaller than every other interactable trigger's claims lastFacingInteractor
 * and reacts to a press. While the event is running or completed, Update calls Run every frame
 * instead. Start and end of the event switch player movement off and back on through an
 * enable_movement Action.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("MGUB Event Editor/Interactive Event")]
public class InteractiveTrigger : SceneEvent {


    public string interactionName = "Use";
    public bool automaticMovementDeactivation = true;
    public float activationDistance = 1;
    public Vector3 activationOffset = Vector3.zero;
    public float angularView = 180;
    public bool interactable = true;
    public float directionFactor;
    /// <summary>
    /// Registry shared by all instances. Entries are added in Start and Update, removed in
    /// OnDestroy, and null entries are pruned in IsFacingSomeoneElse.
    /// </summary>
    private static List<InteractiveTrigger> interactors = new List<InteractiveTrigger>();

    public static InteractiveTrigger lastFacingInteractor = null;

    // Use this for initialization
    void Start() {
        CheckIfPresent();
    }

    private void CheckIfPresent() {
        if (!interactors.Contains(this))
            interactors.Add(this);
    }

    // Update is called once per frame
    void Update() {

        CheckIfPresent();

        interactable = false;
        // 999 is above any possible angle (at most 180), so a trigger out of range never wins the
        // facing comparison.
        directionFactor = 999;
        // Returns early, still not interactable, when lonelyRunning is set and scriptRunning is
        // non-null while this trigger is not running.
        if (lonelyRunning && scriptRunning != null && !running)
            return;

        if (!running && !completed) {

            Transform player;
            bool first = false;
            if (ThirdPersonController.main != null) {
                player = ThirdPersonController.main.transform;
                first = ThirdPersonController.main.firstPerson;
            } else
                player = Camera.main.transform;

            // Distance is measured from the trigger position plus activationOffset to a point 0.5
            // units above the player. An angularView of 180 accepts the player on any side, and 90
            // accepts only the front half.
            if (GameInputManager.main.isControllable && Vector3.Distance(transform.position + activationOffset, player.position + new Vector3(0, .5f, 0)) <= activationDistance && Vector3.Angle(player.position - transform.position, transform.forward) <= angularView) {

                Vector3 dir = transform.position - player.position + activationOffset;
                // In first person the camera's forward is compared; otherwise the player body's
                // forward is used. The angle must be under 70° for the trigger to be usable.
                float diff = first ? Vector3.Angle(dir, Camera.main.transform.forward) : Vector3.Angle(dir, player.forward);
                directionFactor = diff;

                if (diff < 70 ) {

                    interactable = true;

                    for (int e = 0; e < conditions.Count; e++) {
                        if (!conditions[e].Test()) {
                            interactable = false;
                            break;
                        }
                    }
                }
            }

            if (interactable && !PauseMenu.paused) {
                // Because the comparison uses <=, two triggers at exactly the same angle both
                // defer and neither responds.
                if (!IsFacingSomeoneElse()) {
                    lastFacingInteractor = this;
                    if (GameInputManager.actionButtonDown)
                        Run();
                }
            } else {
                interactable = false;
                return;
            }

        } else
            Run();
    }

    private void OnDestroy() {
        if (interactors.Contains(this))
            interactors.Remove(this);
        if (lastFacingInteractor == this)
            lastFacingInteractor = null;
    }

    private void OnDrawGizmosSelected() {
        Color gc = Gizmos.color;
        DrawDefaultGizmos();
        Gizmos.color = new Color(0, 0.25f, 1);
        Gizmos.DrawWireSphere(transform.position + activationOffset, activationDistance);
        Gizmos.color = gc;
    }


    public override void OnEventStart() {
        base.OnEventStart();

        if (automaticMovementDeactivation && ThirdPersonController.main != null) {
            // A one-off enable_movement Action with boolValue1 false locks movement while the
            // event runs. OnEventEnd sends the same Action with true.
            Action a = new Action(this);
            a.type = Action.types.enable_movement;
            a.boolValue1 = false;
            a.Execute();
        }
    }

    public override void OnEventEnd() {
        base.OnEventEnd();

        if (automaticMovementDeactivation && ThirdPersonController.main != null) {
            Action a = new Action(this);
            a.type = Action.types.enable_movement;
            a.boolValue1 = true;
            a.Execute();
        }
    }

    /// <summary>
    /// Other triggers' directionFactor may come from this frame or the last, depending on the order
    /// Update runs in. Destroyed entries compare equal to null in Unity and are removed, and i is
    /// stepped back so the next entry is not skipped.
    /// </summary>
    private bool IsFacingSomeoneElse() {
        for (int i = 0; i < interactors.Count; i++) {
            if (interactors[i] != null) {
                if(interactors[i] != this && interactors[i].directionFactor <= directionFactor && interactors[i].interactable) {
                    return true;
                }
            } else {
                interactors.RemoveAt(i);
                i--;
            }
        }
        return false;
    }
}
