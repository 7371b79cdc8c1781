/*
 * Static helpers used across the game: one-shot 3D audio routed into the master mixer, recursive
 * child lookup by name, angle and distance math, thousands separators for number strings, and
 * creation of the Canvas and GlobalVariables objects from Resources when they are missing. The
 * audio helpers share one static mixer, which is loaded on first use and then reused. The instance
 * part only caches the GlobalVariables component that it finds at Start.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ScriptedScene : MonoBehaviour {
    public static string fraseVisualizzata;
    public static bool talking;
    public static AudioMixer mixer;
    private static GameObject damageText;
    private AudioClip damage;

    private int textSpeed = 70;

    private GlobalVariables globalVariables;
    private bool globalVariablesExists;

    private void Awake() { }

    /// <summary>
    /// The component is looked up only once, here, and globalVariablesExists stays false when no
    /// object named GlobalVariables exists yet.
    /// </summary>
    private void Start() {
        if (GameObject.Find("GlobalVariables") != null) {
            globalVariables = GameObject.Find("GlobalVariables").GetComponent<GlobalVariables>();
            globalVariablesExists = true;
        }
    }

    /// <summary>
    /// Builds a temporary GameObject with a fully 3D AudioSource, where maxDistance is 300 times
    /// radius. The source is routed to the mixer's Music group for a clip named Victory, to the
    /// Menu group when menuSound is set, and to the Sound group otherwise. When MasterMixer can't
    /// be loaded, the source keeps the default output.
    /// </summary>
    public static AudioSource PlayClipAtPoint(AudioClip clip, Vector3 pos, bool menuSound = false, float radius = 1f) {
        if (mixer == null) {
            mixer = Resources.Load("MasterMixer") as AudioMixer;
        }
        var go = new GameObject("One shot audio");
        go.transform.position = pos;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.minDistance = radius;
        source.maxDistance = 300f * radius;
        source.spatialBlend = 1f;
        if (mixer != null) {
            if (clip.name == "Victory") {
                source.outputAudioMixerGroup = mixer.FindMatchingGroups("Music")[0];
            } else {
                if (menuSound) {
                    source.bypassReverbZones = true;
                    source.outputAudioMixerGroup = mixer.FindMatchingGroups("Menu")[0];
                } else {
                    source.outputAudioMixerGroup = mixer.FindMatchingGroups("Sound")[0];
                }
            }
        }
        source.Play();
        // The object is destroyed after clip.length seconds, so the returned source is only valid
        // for that long.
        Destroy(go, clip.length);
        return source;
    }

    /// <summary>
    /// Same as the position overload, except the temporary object is parented to par, so the sound
    /// follows that transform while it plays.
    /// </summary>
    public static AudioSource PlayClipAtPoint(AudioClip clip, Transform par, bool menuSound = false, float radius = 1f) {
        if (mixer == null) {
            mixer = Resources.Load("MasterMixer") as AudioMixer;
        }
        var go = new GameObject("One shot audio");
        go.transform.parent = par;
        go.transform.position = par.position;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.minDistance = radius;
        source.maxDistance = 300f * radius;
        source.spatialBlend = 1f;
        if (mixer != null) {
            if (clip.name == "Victory") {
                source.outputAudioMixerGroup = mixer.FindMatchingGroups("Music")[0];
            } else {
                if (menuSound) {
                    source.bypassReverbZones = true;
                    source.outputAudioMixerGroup = mixer.FindMatchingGroups("Menu")[0];
                } else {
                    source.outputAudioMixerGroup = mixer.FindMatchingGroups("Sound")[0];
                }
            }
        }
        source.Play();
        Destroy(go, clip.length);
        return source;
    }

    /// <summary>
    /// Delegates to the parented overload with the default radius, then moves the source to pos in
    /// the parent's local space.
    /// </summary>
    public static AudioSource PlayClipAtPoint(AudioClip clip, Transform par, Vector3 pos, bool menuSound = false) {
        var source = PlayClipAtPoint(clip, par, menuSound);
        source.transform.localPosition = pos;
        return source;
    }

    /// <summary>
    /// Searches depth-first, in child order, and returns the first match at any depth. The root
    /// itself is never tested, and the method returns null when nothing matches.
    /// </summary>
    public static GameObject FindChild(Transform root, string searchName) {
        foreach (Transform t in root) {
            if (t.name.Equals(searchName))
                return t.gameObject;
            GameObject temp = FindChild(t, searchName);
            if (temp != null)
                return temp;
        }

        return null;
    }

    /// <summary>
    /// Wraps an angle into -180..180 in steps of 360, so 370 becomes 10 and -190 becomes 170.
    /// </summary>
    public static float ClampAngle(float angle) {
        while (angle > 180) angle -= 360;
        while (angle < -180) angle += 360;
        return angle;
    }

    /// <summary>
    /// Scans from the right and counts only digit characters, inserting a dot before every fourth
    /// one. For "1234567", the count reaches 4 at '4', giving "1234.567", and reaches 4 again at
    /// '1', giving "1.234.567".
    /// </summary>
    public static string ApplySeparators(string input) {
        var i = 0;
        for (var j = input.Length - 1; j >= 0; j--) {
            if (input[j] == '0' || input[j] == '1' || input[j] == '2' ||
                input[j] == '3' || input[j] == '4' || input[j] == '5' ||
                input[j] == '6' || input[j] == '7' || input[j] == '8' || input[j] == '9') {
                i++;
                if (i > 3) {
                    input = input.Substring(0, j + 1) + "." + input.Substring(j + 1);
                    i = 1;
                }
            }
        }

        return input;
    }

    /// <summary>
    /// Unsigned angle between the transform's forward axis and the direction to point, from 0 to
    /// 180, made negative when AngleDir reports the point on the other side around relative.up.
    /// </summary>
    public static float OrientedAngle(Vector3 point, Transform relative) {
        return Vector3.Angle(point - relative.position, relative.forward) *
               AngleDir(relative.forward, point - relative.position, relative.up);
    }

    /// <summary>
    /// The sign of (fwd × targetDir) · up tells the side. With fwd (0,0,1), up (0,1,0) and a target
    /// at (1,0,0), the cross product is (0,1,0), so the result is 1. The result is 0 when the
    /// target is collinear with fwd.
    /// </summary>
    public static float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up) {
        var dir = Vector3.Dot(Vector3.Cross(fwd, targetDir), up);
        if (dir > 0.0f) {
            return 1.0f;
        } else if (dir < 0.0f) {
            return -1.0f;
        } else {
            return 0.0f;
        }
    }

    /// <summary>
    /// Instantiates the Canvas prefab only when UIObjectsContainer.main is unset, and names it so
    /// it can be found by name.
    /// </summary>
    public static void CheckForCanvas() {
        if (UIObjectsContainer.main == null) {
            var canvas = Resources.Load<GameObject>("Canvas");
            var instance = Instantiate(canvas);
            instance.name = "Canvas";
        }
    }

    /// <summary>
    /// Both the static reference and a scene search by name must fail before a new copy is created.
    /// The copy survives scene loads, so this runs once per session in practice.
    /// </summary>
    public static void CheckForGlobalVariables() {
        if (GlobalVariables.main == null && GameObject.Find("GlobalVariables") == null) {
            var globalVariables = (GameObject)Instantiate(Resources.Load("StartGlobalVariables"));
            globalVariables.name = "GlobalVariables";
            DontDestroyOnLoad(globalVariables);
        }
    }

    public static float SqrDistance(Vector3 first, Vector3 second) {
        return Vector3.SqrMagnitude(first - second);
    }

    public static Vector3 MidPoint(Vector3 first, Vector3 second) {
        return new Vector3((first.x + second.x) * 0.5f, (first.y + second.y) * 0.5f, (first.z + second.z) * 0.5f);
    }

    //Returns the sqr distance of point from [point1, point2] segment and closestPoint used:
    // 4 = Between two points
    // 1 = point1
    // 2 = point2
    public static float SqrLineDistance(Vector3 lineP1, Vector3 lineP2, Vector3 point, out int closestPoint) {
        var lineV = lineP2 - lineP1;
        // The projection of the point onto the segment direction; a value of zero or less means
        // the point lies before lineP1.
        var proj = Vector3.Dot(point - lineP1, lineV);
        if (proj <= 0) {
            closestPoint = 1;
            return SqrDistance(point, lineP1);
        }

        // req is the squared segment length, so proj at or above it means the point lies beyond
        // lineP2.
        var req = Vector3.Dot(lineV, lineV);
        if (req <= proj) {
            closestPoint = 2;
            return SqrDistance(point, lineP2);
        }

        // For P1 (0,0,0), P2 (4,0,0) and point (1,2,0): proj is 4, req is 16 and fac is 0.25, so
        // closest is (1,0,0), the result is 4 and closestPoint is 4.
        var fac = proj / req;
        var closest = lineP1 + fac * lineV;
        closestPoint = 4;
        return SqrDistance(point, closest);
    }
}
