// Stand-in for the Unity engine (stubs/UnityEngine): AudioMixer and AudioMixerGroup (names only, no mixing).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        // The host's part: a group of this mixer, as the editor would hold it.
        public AudioMixerGroup AddGroup(string name)
        {
            AudioMixerGroup group = new AudioMixerGroup();
            group.name = name;
            groups.Add(group);
            return group;
        }

        // The groups whose name contains subPath, in the order in which they were added.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in groups)
            {
                if (group != null && group.name != null && group.name.Contains(subPath ?? ""))
                {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }
    }
}
