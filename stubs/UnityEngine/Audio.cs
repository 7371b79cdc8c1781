// Stand-in for the Unity engine (stubs/UnityEngine): AudioClip (with .wav loading) and AudioSource.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Audio;

namespace UnityEngine
{
    // Samples are kept as floats in -1..1, interleaved by channel as Unity's SetData gives them.
    public class AudioClip : Object
    {
        private float[] data;
        private int sampleCount;
        private int channelCount;
        private int rate;

        public int samples
        {
            get { return sampleCount; }
        }

        public int channels
        {
            get { return channelCount; }
        }

        public int frequency
        {
            get { return rate; }
        }

        public float length
        {
            get { return rate > 0 ? (float)sampleCount / rate : 0f; }
        }

        /// <summary>
        /// The stream argument is ignored here, and the whole clip is always held in memory; Unity,
        /// by contrast, plays a streamed clip from a reader callback.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                Debug.LogError("AudioClip.Create: length, channels and frequency must be larger than 0.");
                return null;
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.sampleCount = lengthSamples;
            clip.channelCount = channels;
            clip.rate = frequency;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        // Writes data from sample frame offsetSamples on, wrapping round to the start past the clip's end.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data == null || this.data.Length == 0 || offsetSamples < 0)
            {
                return false;
            }
            int start = offsetSamples * channelCount;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % this.data.Length] = data[i];
            }
            return true;
        }

        // One sample of one channel, for AudioSource; frame must be inside the clip.
        internal float Sample(int frame, int channel)
        {
            return data[frame * channelCount + channel];
        }

        // A 16-bit PCM RIFF/WAVE file (chunks other than fmt and data skipped), named after the file; else null.
        internal static AudioClip LoadWav(string fullPath)
        {
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(fullPath);
            }
            catch (Exception)
            {
                return null;
            }
            if (bytes.Length < 12 || Tag(bytes, 0) != "RIFF" || Tag(bytes, 8) != "WAVE")
            {
                return null;
            }
            int channels = 0;
            int frequency = 0;
            bool pcm16 = false;
            int dataStart = -1;
            int dataLength = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Tag(bytes, pos);
                long size = BitConverter.ToUInt32(bytes, pos + 4);
                int body = pos + 8;
                long available = bytes.Length - body;
                if (id == "fmt ")
                {
                    if (size < 16 || available < 16)
                    {
                        return null;
                    }
                    int format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    pcm16 = format == 1 && BitConverter.ToUInt16(bytes, body + 14) == 16;
                }
                else if (id == "data")
                {
                    dataStart = body;
                    dataLength = (int)Math.Min(size, available);
                    break;
                }
                pos = (int)Math.Min(bytes.Length, body + size + (size & 1));
            }
            if (!pcm16 || channels <= 0 || frequency <= 0 || dataStart < 0)
            {
                return null;
            }
            int frames = dataLength / (2 * channels);
            if (frames <= 0)
            {
                return null;
            }
            AudioClip clip = Create(Path.GetFileNameWithoutExtension(fullPath), frames, channels, frequency, false);
            for (int i = 0; i < clip.data.Length; i++)
            {
                clip.data[i] = BitConverter.ToInt16(bytes, dataStart + 2 * i) / 32768f;
            }
            return clip;
        }

        private static string Tag(byte[] bytes, int at)
        {
            return at + 4 <= bytes.Length ? System.Text.Encoding.ASCII.GetString(bytes, at, 4) : "";
        }
    }

    // Plays nothing aloud: it keeps the play position, which advances with unscaled time until the clip's end.
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> playingSources = new List<AudioSource>();

        [SerializeField] private AudioClip audioClip;
        [SerializeField] private float sourceVolume = 1f;
        [SerializeField] private float sourcePitch = 1f;
        [SerializeField] private float sourceMinDistance = 1f;
        [SerializeField] private float sourceMaxDistance = 500f;
        [SerializeField] private float sourceSpatialBlend;
        [SerializeField] private bool sourceBypassReverbZones;
        [SerializeField] private AudioMixerGroup mixerGroup;

        private bool playing;
        private float position;

        // A new clip stops the one playing.
        public AudioClip clip
        {
            get { return audioClip; }
            set
            {
                if (!ReferenceEquals(audioClip, value))
                {
                    Stop();
                    audioClip = value;
                }
            }
        }

        public float volume
        {
            get { return sourceVolume; }
            set { sourceVolume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return sourcePitch; }
            // The pitch is stored without a range check and never affects playback here, unlike
            // Unity, which limits it and plays faster or slower by it.
            set { sourcePitch = value; }
        }

        public float minDistance
        {
            get { return sourceMinDistance; }
            set { sourceMinDistance = value; }
        }

        public float maxDistance
        {
            get { return sourceMaxDistance; }
            set { sourceMaxDistance = value; }
        }

        public float spatialBlend
        {
            get { return sourceSpatialBlend; }
            set { sourceSpatialBlend = Mathf.Clamp01(value); }
        }

        public bool bypassReverbZones
        {
            get { return sourceBypassReverbZones; }
            set { sourceBypassReverbZones = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return mixerGroup; }
            set { mixerGroup = value; }
        }

        // Seconds into the clip.
        public float time
        {
            // This property is read-only in this stub, unlike Unity's AudioSource.time, which can
            // also be set to seek within the clip.
            get { return position; }
        }

        public bool isPlaying
        {
            get { return playing; }
        }

        // From the start of the clip; a source without a clip, disabled or on an inactive object does not play.
        public void Play()
        {
            position = 0f;
            if (audioClip == null || !enabled || !gameObject.activeInHierarchy)
            {
                playing = false;
                return;
            }
            playing = true;
            if (!playingSources.Contains(this))
            {
                playingSources.Add(this);
            }
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        // The last numSamples samples of the channel played up to now, times volume; zeros before the start and
        // when nothing plays. A channel past the clip's gives its last one (a mono clip is heard on both sides).
        public float[] GetOutputData(int numSamples, int channel)
        {
            float[] output = new float[Math.Max(0, numSamples)];
            if (!playing || audioClip == null || channel < 0 || audioClip.channels <= 0)
            {
                return output;
            }
            int c = Math.Min(channel, audioClip.channels - 1);
            int now = Math.Min((int)(position * audioClip.frequency), audioClip.samples);
            for (int i = 0; i < output.Length; i++)
            {
                int frame = now - output.Length + i;
                if (frame >= 0)
                {
                    output[i] = audioClip.Sample(frame, c) * sourceVolume;
                }
            }
            return output;
        }

        // Once a frame, from the Engine: every playing source on an active object that is enabled advances.
        internal static void AdvanceAll(float unscaledDeltaTime)
        {
            for (int i = playingSources.Count - 1; i >= 0; i--)
            {
                AudioSource s = playingSources[i];
                if (s == null || !s.playing)
                {
                    playingSources.RemoveAt(i);
                    continue;
                }
                if (!s.enabled || !s.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (s.audioClip != null)
                {
                    // The position always advances by plain unscaled time, so a source with pitch
                    // 2 still takes the clip's full length to end, unlike in Unity.
                    s.position += unscaledDeltaTime;
                }
                if (s.audioClip == null || s.position >= s.audioClip.length)
                {
                    s.Stop();
                    playingSources.RemoveAt(i);
                }
            }
        }
    }
}
