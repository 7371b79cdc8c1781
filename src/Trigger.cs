/*
 * Runs its SceneEvent once the player (or the main camera when there is no player) is inside its
 * collider and every condition passes. Until then, each frame re-tests the conditions and turns
 * the collider on once they hold. Once running or completed, it turns the collider off and calls
 * Run every frame.
 */
using UnityEngine;

[AddComponentMenu("DALRETRA Event Editor/Trigger Event")]
public class Trigger : SceneEvent {
    public float radius = 10f;

    public Collider collider;

    void Update() {
        // A lonely trigger stays idle while another scene script is running, unless it is itself
        // running.
        if (lonelyRunning && SceneEvent.scriptRunning != null && !running) {
            return;
        }

        if (!running && !completed) {
            var condition = true;
            for (var a = 0; a < conditions.Count; a++) {
                if (!conditions[a].Test()) {
                    condition = false;
                    break;
                }
            }

            // The collider is only ever switched on in this branch; it is switched off once the
            // event runs or completes.
            if (!collider.enabled) {
                collider.enabled = condition;
            }

            var position = ThirdPersonController.main != null
                ? ThirdPersonController.main.transform.position
                : Camera.main.transform.position;

            if (condition && IsInside(collider, position)) {
                Run();
            }
        }
        else {
            if (collider.enabled) {
                collider.enabled = false;
            }
            Run();
        }
    }

    public static bool IsInside(Collider c, Vector3 point) {
        // ClosestPoint returns the point itself when the point is inside the collider, so a
        // distance under 0.01 counts as inside.
        return Vector3.Distance(c.ClosestPoint(point), point) < 0.01f;
    }

    /// <summary>
    /// Adding the component in the editor gives it its own trigger BoxCollider and moves the object
    /// to layer 18.
    /// </summary>
    public void Reset() {
        var collider = gameObject.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        this.collider = collider;
        gameObject.layer = 18;
    }
}
