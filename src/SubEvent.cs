/*
 * Runs its SceneEvent every frame while running, defaults to looping, and when it ends also ends
 * its parent once, then drops that link.
 */
using UnityEngine;

[AddComponentMenu("DALRETRA Event Editor/Sub Event")]
public class SubEvent : SceneEvent {
    public SceneEvent parent;

    void Update() {
        if (running) {
            Run();
        }
    }

    void Reset() {
        looping = true;
    }

    public override void OnEventEnd() {
        base.OnEventEnd();
        if (parent != null) {
            parent.OnEventEnd();
            parent = null;
        }
    }
}
