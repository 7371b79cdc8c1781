// Stand-in for the Unity engine (stubs/UnityEngine): Animator, controllers, Animation, clips and avatars.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    // Overrides a base controller's clips by clip name; a clip not overridden reads as null.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimationClip this[string clipName]
        {
            get
            {
                AnimationClip clip;
                return clipName != null && overrides.TryGetValue(clipName, out clip) ? clip : null;
            }
            set
            {
                if (value == null)
                {
                    overrides.Remove(clipName);
                }
                else
                {
                    overrides[clipName] = value;
                }
            }
        }
    }

    public class AnimationClip : Object
    {
    }

    public class Avatar : Object
    {
    }

    public struct AnimatorStateInfo
    {
        private readonly int hash;
        private readonly float time;

        internal AnimatorStateInfo(int fullPathHash, float normalizedTime)
        {
            hash = fullPathHash;
            time = normalizedTime;
        }

        public int fullPathHash
        {
            get { return hash; }
        }

        public float normalizedTime
        {
            get { return time; }
        }
    }

    // Keeps parameters and the current state so that they can be read back; it animates nothing.
    // The state is a hash (0 is the controller's default state); its normalizedTime is the one given to Play,
    // otherwise 0, and does not advance.
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController controller;
        [SerializeField] private Avatar avatarAsset;

        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private int stateHash;
        private float stateTime;

        // Changing the controller sends the animator back to the default state, as Unity does.
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                if (!ReferenceEquals(controller, value))
                {
                    controller = value;
                    stateHash = 0;
                    stateTime = 0f;
                }
            }
        }

        public Avatar avatar
        {
            get { return avatarAsset; }
            set { avatarAsset = value; }
        }

        // FNV-1a over the characters: stable from run to run (unlike string.GetHashCode).
        public static int StringToHash(string name)
        {
            if (name == null)
            {
                return 0;
            }
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return (int)hash;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            ints[name] = value;
        }

        // A trigger is a bool that stays set: the stand-in has no transitions to consume it.
        public void SetTrigger(string name)
        {
            bools[name] = true;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }

        public int GetInteger(string name)
        {
            int value;
            return ints.TryGetValue(name, out value) ? value : 0;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
        {
            CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration)
        {
            stateHash = stateHashName;
            stateTime = 0f;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            stateHash = stateNameHash;
            stateTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateHash, stateTime);
        }

        // Back to the default state; the parameters are kept.
        public void Rebind()
        {
            stateHash = 0;
            stateTime = 0f;
        }
    }

    // The legacy Animation component: named clips; Play only says whether the clip is there.
    public class Animation : Behaviour
    {
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        [SerializeField] private List<string> clipNames = new List<string>();

        public AnimationClip GetClip(string name)
        {
            int i = clipNames.IndexOf(name);
            return i >= 0 ? clips[i] : null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = clipNames.IndexOf(newName);
            if (i >= 0)
            {
                clips[i] = clip;
            }
            else
            {
                clipNames.Add(newName);
                clips.Add(clip);
            }
        }

        public bool Play(string animation)
        {
            return GetClip(animation) != null;
        }
    }
}
