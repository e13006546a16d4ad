// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener and Resources. Plain holders, written from the game's callers; no sound is mixed or output.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Only Logarithmic is defined here, unlike Unity, which also has Linear and Custom.
    /// </summary>
    public enum AudioRolloffMode
    {
        Logarithmic
    }

    public class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        private AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
            data = new float[samples * channels];
        }

        /// <summary>
        /// The stream flag is ignored, so the clip always holds all its samples in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, lengthSamples, channels, frequency);
        }

        // data is interleaved by channel; offsetSamples counts samples per channel.
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, this.data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }

        // Reads a RIFF/WAVE file: channels, rate and data size give the length; 16-bit PCM samples are kept as floats.
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            int channels = 1, rate = 0, bits = 16, format = 1;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, body);
                    channels = BitConverter.ToInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    size = Math.Min(size, bytes.Length - body);
                    int frames = size / Math.Max(1, channels * bits / 8);
                    AudioClip clip = new AudioClip(name, frames, channels, rate);
                    if (format == 1 && bits == 16)
                    {
                        for (int i = 0; i < clip.data.Length; i++)
                            clip.data[i] = BitConverter.ToInt16(bytes, body + i * 2) / 32768f;
                    }
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        private bool playing;
        private float playStart;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }

        // True from Play until the clip's length has passed in unscaled time; a looping source plays on.
        public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - playStart < clip.length);

        /// <summary>
        /// Play only records the start time, so isPlaying ends after the clip's length whatever the
        /// pitch, unlike Unity, where a higher pitch shortens playback.
        /// </summary>
        public void Play()
        {
            playing = clip != null;
            playStart = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public static class Resources
    {
        private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        // Only clips under "Audio/" exist, as Resources/Audio/<name>.wav beside the program; anything else is a missing asset.
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(AudioClip) || path == null || !path.StartsWith("Audio/")) return null;
            if (clips.TryGetValue(path, out AudioClip cached) && cached != null) return cached as T;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (!File.Exists(file)) return null;
            AudioClip clip = AudioClip.FromWav(Path.GetFileName(path), File.ReadAllBytes(file));
            clips[path] = clip;
            return clip as T;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Font)) return null;
            // Any path gives a new Font holding only that name, unlike Unity, which returns its
            // built-in asset.
            return new Font { name = path } as T;
        }
    }
}
