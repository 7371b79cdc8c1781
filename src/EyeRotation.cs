/*
 * Moves a pair of eyes in small random glances and, if eyelid transforms are assigned, plays
 * blinks at random intervals. The work runs in LateUpdate, after the frame's Update calls. Start
 * stores the rest angles of both eyes and all four eyelids. LateUpdate then calls
 * UpdateEyeDirection on a timer to pick new random offsets, eases both eyes toward them, and sends
 * the eyes back toward rest while the owning Entity has a looking target. RLerp blends every angle
 * so that values near the 0/360 seam do not swing the long way round.
 */
using UnityEngine;

public class EyeRotation : MonoBehaviour {

    [Header("Place this script just on one eye!")]
    public Transform otherEye;
    Vector3 startDirection1;
    Vector3 startDirection2;

    Vector3 direction1;
    Vector3 direction2;

    float direction;
    float directionV;
    [HideInInspector]
    public bool lookTarget;
    public Entity entity;

    float time;

    public bool random = true;

    /// <summary>
    /// Fixed extra z rotation for the second eye, added in both the wandering and the target
    /// branch.
    /// </summary>
    float offset = 10;

    float nextChange = 0.8f;
    float nextBlinkingChange = 0.8f;

    [Header("If you want to add eyelid movement assign these transforms")]
    public Transform upperEyelid1;
    public Transform upperEyelid2;
    public Transform lowerEyelid1;
    public Transform lowerEyelid2;

    /// <summary>
    /// Euler deltas added to each eyelid's rest rotation at the peak of a blink.
    /// </summary>
    public Vector3 upperOffset = new Vector3(-30, -30, -30);
    public Vector3 lowerOffset = new Vector3(30, 30, 30);

    Vector3 upperEyelid1Rotation;
    Vector3 upperEyelid2Rotation;
    Vector3 lowerEyelid1Rotation;
    Vector3 lowerEyelid2Rotation;

    float blinkingTime = 0;
    public float blinkingSpeed = 1;

    void Start () {

        startDirection1 = transform.localEulerAngles;
        startDirection2 = otherEye.localEulerAngles;

        direction1 = startDirection1;
        direction2 = startDirection2;

        direction = 0;
        lookTarget = false;

       // Assigning upperEyelid1 turns on all the eyelid code, which then uses all four eyelid
       // transforms, so all four are expected to be assigned together.
       if(upperEyelid1 != null){

            upperEyelid1Rotation = upperEyelid1.localEulerAngles;
            upperEyelid2Rotation = upperEyelid2.localEulerAngles;
            lowerEyelid1Rotation = lowerEyelid1.localEulerAngles;
            lowerEyelid2Rotation = lowerEyelid2.localEulerAngles;

            nextBlinkingChange = Random.Range(3f, 6f);

        }

        if (entity == null)
            entity = transform.root.GetComponent<Entity>();

        nextChange = Random.Range(.4f, 1.7f);

    }

    void LateUpdate() {

        time += Time.deltaTime;
        if (time > nextChange) {
            time = 0;
            UpdateEyeDirection();
        }

        if (entity != null)
            lookTarget = entity.lookingTarget != null;

        if (random) {
            if (!lookTarget) {
                // The factor Time.deltaTime * 30 gives about 0.5 at 60 fps, so each frame closes
                // half the remaining gap. Frames of 1/30 s or longer reach 1, which Lerp clamps,
                // so the eye snaps to the target.
                direction1 = RLerp(direction1, startDirection1 + new Vector3(directionV, 0, direction), Time.deltaTime * 30);
                direction2 = RLerp(direction2, startDirection2 + new Vector3(directionV, 0, direction + offset), Time.deltaTime * 30);
                transform.localEulerAngles = direction1;
                otherEye.localEulerAngles = direction2;
            } else {
                // With a target, eye one returns to its rest angle and eye two returns to rest
                // plus the fixed offset.
                direction1 = RLerp(direction1, startDirection1, Time.deltaTime * 30);
                direction2 = RLerp(direction2, startDirection2 + new Vector3(0, 0, offset), Time.deltaTime * 30);
                transform.localEulerAngles = direction1;
                otherEye.localEulerAngles = direction2;
            }
        }

        if (upperEyelid1 != null) {
            blinkingTime += Time.deltaTime;
            // For 0.5 s after nextBlinkingChange, value = sin(t·4π) rises from 0 to 1 at t=0.125 s
            // and falls back to 0 at 0.25 s. It then goes negative, and Vector3.Lerp clamps that
            // to 0, so the visible blink lasts about a quarter second.
            if (blinkingTime >= nextBlinkingChange && blinkingTime < nextBlinkingChange + 0.5f) {
                float value = Mathf.Sin((blinkingTime - nextBlinkingChange) * Mathf.PI * 4);
                upperEyelid1.localEulerAngles = RLerp(upperEyelid1Rotation, upperEyelid1Rotation + upperOffset, value);
                upperEyelid2.localEulerAngles = RLerp(upperEyelid2Rotation, upperEyelid2Rotation + upperOffset, value);
                lowerEyelid1.localEulerAngles = RLerp(lowerEyelid1Rotation, lowerEyelid1Rotation + lowerOffset, value);
                lowerEyelid2.localEulerAngles = RLerp(lowerEyelid2Rotation, lowerEyelid2Rotation + lowerOffset, value);
            } else if (blinkingTime > nextBlinkingChange + 0.5f) {
                // A blinkingSpeed of zero or less pushes the next blink out to 999 s. Otherwise
                // the 3–6 s interval is divided by the speed, so a speed of 2 gives 1.5–3 s.
                if (blinkingSpeed <= 0)
                    nextBlinkingChange = 999;
                else
                    nextBlinkingChange = Random.Range(3, 6f) / blinkingSpeed;
                blinkingTime = 0;
            } else {
                upperEyelid1.localEulerAngles = upperEyelid1Rotation;
                upperEyelid2.localEulerAngles = upperEyelid2Rotation;
                lowerEyelid1.localEulerAngles = lowerEyelid1Rotation;
                lowerEyelid2.localEulerAngles = lowerEyelid2Rotation;

            }
        }
    }

    void UpdateEyeDirection ()
    {
        if (otherEye != null) {
            // Yaw offset on z is in −15..15 and the vertical offset on x is in −8..2. The next
            // pick comes after 0.4–2.7 s. If otherEye is null, nothing changes, and nextChange
            // keeps its old value.
            direction = Random.Range(-15f, 15);
            directionV = Random.Range(-8f, 2);
            nextChange = Random.Range(.4f, 2.7f);
        }
    }

    /// <summary>
    /// Works per axis. When from and to are more than 180° apart, from is moved 360° to the side of
    /// to before the Lerp. For example, from.x=350 and to.x=10 gives mid=−10, so the blend goes
    /// −10→10 through 0 rather than back through 180. Results outside 0..360 are used as euler
    /// angles as they are.
    /// </summary>
    Vector3 RLerp(Vector3 from, Vector3 to, float time) {

        Vector3 mid = new Vector3(0, 0, 0);

        if (Mathf.Abs(from.x - to.x) <= 180)
            mid.x = from.x;
        else if (from.x < 180)
            mid.x = from.x + 360;
        else
            mid.x = from.x - 360;

        if (Mathf.Abs(from.y - to.y) <= 180)
            mid.y = from.y;
        else if (from.y < 180)
            mid.y = from.y + 360;
        else
            mid.y = from.y - 360;

        if (Mathf.Abs(from.z - to.z) <= 180)
            mid.z = from.z;
        else if (from.z < 180)
            mid.z = from.z + 360;
        else
            mid.z = from.z - 360;

        return Vector3.Lerp(mid, to, time);

    }

}
