using UnityEngine;

namespace CombatSystem {

    /// <summary>
    /// Caps the volume of the music AudioSource beside it (on the main camera) at musicVolume, so
    /// that a scene change can silence the music by setting it to 0.
    /// </summary>
    public class MusicManager : MonoBehaviour {

        public float musicVolume = 1;

        public static MusicManager main;

        AudioSource source;

        private void Awake() {
            main = this;
            source = GetComponent<AudioSource>();
        }

        void LateUpdate() {
            if (source != null && source.volume > musicVolume)
                source.volume = musicVolume;
        }

        private void OnDestroy() {
            main = null;
        }
    }
}
