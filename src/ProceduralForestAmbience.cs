using UnityEngine;

/// <summary>
/// Menu forest ambience made in code, for when no recorded loop ships (MainMenuController adds
/// this then). On Awake it computes one seamless looping clip, wind from low-passed white noise
/// with slow gusts plus a few bird chirps, and plays it on an AudioSource of its own.
/// </summary>
public class ProceduralForestAmbience : MonoBehaviour
{
    private const int SampleRate = 22050;
    private const float LoopSeconds = 6f;
    /// <summary>Fixed seed, so the menu sounds the same every time.</summary>
    private const int Seed = 7919;
    /// <summary>Cutoff of the low-pass that turns white noise into a soft rush.</summary>
    private const float WindCutoffHz = 400f;
    private const float WindPeak = 0.5f;
    private const int ChirpCount = 4;
    private const float ChirpLevel = 0.25f;
    private const float Volume = 0.3f;

    private AudioSource source;
    private AudioClip clip;

    private void Awake()
    {
        clip = BuildClip();

        // A source of its own: the object's first AudioSource belongs to MainMenuController and
        // stays silent without a recorded clip.
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.loop = true;
        source.volume = Volume;
        source.spatialBlend = 0f;
        source.Play();
    }

    private AudioClip BuildClip()
    {
        // A seeded System.Random leaves UnityEngine.Random's state alone (the menu's zombie timing
        // uses it).
        var rng = new System.Random(Seed);
        int n = Mathf.RoundToInt(SampleRate * LoopSeconds);
        // The last quarter second of noise past the end is blended into the start, so the loop
        // has no click at its seam.
        int blend = SampleRate / 4;

        float[] wind = new float[n + blend];
        float a = 1f - Mathf.Exp(-2f * Mathf.PI * WindCutoffHz / SampleRate);
        float lp1 = 0f;
        float lp2 = 0f;
        float peak = 0f;
        for (int i = 0; i < wind.Length; i++)
        {
            float white = (float)(rng.NextDouble() * 2.0 - 1.0);
            // Two one-pole stages roll off the hiss more steeply than one.
            lp1 += a * (white - lp1);
            lp2 += a * (lp1 - lp2);
            wind[i] = lp2;
            peak = Mathf.Max(peak, Mathf.Abs(lp2));
        }
        float scale = peak > 0f ? WindPeak / peak : 0f;

        float[] data = new float[n];
        for (int i = 0; i < n; i++)
        {
            float w = wind[i];
            if (i < blend)
            {
                // Equal-power crossfade: the noise is uncorrelated, so square-root weights keep
                // its loudness even through the blend.
                float t = (float)i / blend;
                w = wind[i] * Mathf.Sqrt(t) + wind[n + i] * Mathf.Sqrt(1f - t);
            }
            // Whole cycles over the loop, so the gusts also continue across the seam.
            float phase = 2f * Mathf.PI * i / n;
            float gust = 0.65f + 0.25f * Mathf.Sin(phase) + 0.1f * Mathf.Sin(3f * phase + 1f);
            data[i] = w * scale * gust;
        }

        for (int c = 0; c < ChirpCount; c++)
        {
            AddChirps(data, rng);
        }

        for (int i = 0; i < n; i++)
        {
            data[i] = Mathf.Clamp(data[i], -1f, 1f);
        }

        AudioClip result = AudioClip.Create("ProceduralForest", n, 1, SampleRate, false);
        result.SetData(data, 0);
        return result;
    }

    /// <summary>One bird call: one to three short pitch sweeps in a row, placed inside the loop.</summary>
    private void AddChirps(float[] data, System.Random rng)
    {
        int length = Mathf.RoundToInt(SampleRate * (0.06f + 0.08f * (float)rng.NextDouble()));
        int gap = Mathf.RoundToInt(SampleRate * 0.05f);
        int repeats = rng.Next(1, 4);
        int span = repeats * (length + gap);
        if (span >= data.Length) { return; }

        int start = rng.Next(0, data.Length - span);
        float fromHz = 2500f + 1500f * (float)rng.NextDouble();
        float toHz = fromHz + 800f + 1200f * (float)rng.NextDouble();
        // Some calls fall instead of rise.
        if (rng.Next(2) == 0)
        {
            float swap = fromHz;
            fromHz = toHz;
            toHz = swap;
        }

        for (int r = 0; r < repeats; r++)
        {
            int offset = start + r * (length + gap);
            float phase = 0f;
            for (int j = 0; j < length; j++)
            {
                float t = (float)j / length;
                phase += 2f * Mathf.PI * Mathf.Lerp(fromHz, toHz, t) / SampleRate;
                // Keeps the phase small so float precision holds over the sweep.
                if (phase > 2f * Mathf.PI) { phase -= 2f * Mathf.PI; }
                // A squared sine envelope starts and ends at zero, so each chirp has no click.
                float env = Mathf.Sin(Mathf.PI * t);
                data[offset + j] += ChirpLevel * env * env * Mathf.Sin(phase);
            }
        }
    }

    private void OnDestroy()
    {
        // A clip made at runtime is not freed with the scene.
        if (clip != null)
        {
            Destroy(clip);
        }
    }
}
