/*
 * Plays one-shot sound effects by name from anywhere through static calls. The first read of
 * Instance finds an AudioManager in the scene or creates one; Awake then makes it the persistent
 * single copy, builds five 2D AudioSources on it and fills the clip table from Resources. Play and
 * PlayAt look up the clip by enum index and spawn a throwaway GameObject with its own AudioSource.
 * They start it and schedule that object's destruction for when the clip should have finished at
 * its chosen pitch.
 */
using System;
using UnityEngine;

/// <summary>
/// Singleton that plays all SFX. Created on demand if none exists.
/// Usage: AudioManager.Play(AudioManager.SFX.Gunshot);
///        AudioManager.PlayAt(AudioManager.SFX.ZombieDeath, worldPosition);
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;

    // ── SFX enum ───────────────────────────────────────────────────────────
    public enum SFX
    {
        Gunshot,
        Reload,
        Hurt,
        ZombieDeath,
        Pickup,
        BallDrop,
        Upgrade,
        Buy,
        RoundStart,
        GameOver,
        KnifeSwipe,
        BossRoar,
        BossSmash,
        BossDeath,
        BallHit,
        Victory,
    }

    /// <summary>
    /// Indexed by (int)SFX, so it has exactly one slot per enum member (16). A new SFX member needs
    /// a larger array and a matching Load line, or its lookup throws IndexOutOfRangeException.
    /// </summary>
    private AudioClip[] clips = new AudioClip[16];

    // ── Private ────────────────────────────────────────────────────────────
    private AudioSource[] sources2D; // pool for non-spatial one-shots
    private int currentSourceIndex;

    // ── Singleton bootstrap ────────────────────────────────────────────────
    public static AudioManager Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed manager as missing, so a new
            // one is found or made after it goes away.
            if (instance == null)
                instance = EnsureInstance();

            return instance;
        }
    }

    private static AudioManager EnsureInstance()
    {
        AudioManager existing = FindAnyObjectByType<AudioManager>();
        if (existing != null)
            return existing;

        GameObject go = new GameObject("AudioManager");
        // AddComponent runs Awake at once, so the returned manager already has its sources and
        // clips and has set the static field itself.
        return go.AddComponent<AudioManager>();
    }

    private void Awake()
    {
        // A second manager, such as one placed in a later scene, removes its whole GameObject and
        // stops before touching the pool or the clips.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        sources2D = new AudioSource[5];
        for (int i = 0; i < sources2D.Length; i++)
        {
            sources2D[i] = gameObject.AddComponent<AudioSource>();
            sources2D[i].playOnAwake = false;
            sources2D[i].spatialBlend = 0f;
            sources2D[i].volume = 0.8f;
        }

        LoadClips();
    }

    private void LoadClips()
    {
        clips[(int)SFX.Gunshot]     = Resources.Load<AudioClip>("Audio/sfx_gunshot");
        clips[(int)SFX.Reload]      = Resources.Load<AudioClip>("Audio/sfx_reload");
        clips[(int)SFX.Hurt]        = Resources.Load<AudioClip>("Audio/sfx_hurt");
        clips[(int)SFX.ZombieDeath] = Resources.Load<AudioClip>("Audio/sfx_zombie_death");
        clips[(int)SFX.Pickup]      = Resources.Load<AudioClip>("Audio/sfx_pickup");
        clips[(int)SFX.BallDrop]    = Resources.Load<AudioClip>("Audio/sfx_ball_drop");
        clips[(int)SFX.Upgrade]     = Resources.Load<AudioClip>("Audio/sfx_upgrade");
        clips[(int)SFX.Buy]         = Resources.Load<AudioClip>("Audio/sfx_buy");
        clips[(int)SFX.RoundStart]  = Resources.Load<AudioClip>("Audio/sfx_round_start");
        clips[(int)SFX.GameOver]    = Resources.Load<AudioClip>("Audio/sfx_game_over");
        clips[(int)SFX.KnifeSwipe]  = Resources.Load<AudioClip>("Audio/sfx_knife_swipe");
        clips[(int)SFX.BossRoar]    = Resources.Load<AudioClip>("Audio/sfx_boss_roar");
        clips[(int)SFX.BossSmash]   = Resources.Load<AudioClip>("Audio/sfx_boss_smash");
        clips[(int)SFX.BossDeath]   = Resources.Load<AudioClip>("Audio/sfx_boss_death");
        clips[(int)SFX.BallHit]     = Resources.Load<AudioClip>("Audio/sfx_ball_hit");
        clips[(int)SFX.Victory]     = Resources.Load<AudioClip>("Audio/sfx_victory");
    }

    // ── Play options (static helpers to create a new AudioSource per call) ──
    public static void Play(SFX sfx, float volume = 1f, float pitchVariance = 0f)
    {
        AudioManager mgr = Instance;
        if (mgr == null) return;

        AudioClip clip = mgr.clips[(int)sfx];
        // Resources.Load gives null for a missing asset, so an absent file makes the call silent
        // instead of failing.
        if (clip == null) return;

        // With pitchVariance 0.1 the pitch falls anywhere from 0.9 to 1.1; zero or negative
        // variance keeps normal pitch.
        float pitch = pitchVariance > 0f
            ? 1f + UnityEngine.Random.Range(-pitchVariance, pitchVariance)
            : 1f;

        GameObject tempGO = new GameObject($"SFX2D_{sfx}")
        {
            transform = { position = Vector3.zero }
        };

        AudioSource source = tempGO.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = Mathf.Clamp01(volume);
        source.pitch = pitch;
        source.spatialBlend = 0f;
        source.bypassEffects = false;
        source.bypassListenerEffects = false;
        source.bypassReverbZones = true;
        source.dopplerLevel = 0f;
        source.loop = false;
        source.Play();

        // Lifetime is clip length divided by pitch plus a 0.1 s margin: a 2 s clip at pitch 0.5
        // plays for 4 s, so the object lives 4.1 s. Mathf.Max keeps the divisor at least 0.01 when
        // a large variance drives pitch to zero or below.
        UnityEngine.Object.Destroy(tempGO, clip.length / Mathf.Max(0.01f, pitch) + 0.1f);
    }

    public static void PlayAt(SFX sfx, Vector3 position, float volume = 1f, float pitchVariance = 0f)
    {
        AudioManager mgr = Instance;
        if (mgr == null) return;

        AudioClip clip = mgr.clips[(int)sfx];
        if (clip == null) return;

        GameObject tempGO = new GameObject("SFX_3D")
        {
            transform = { position = position }
        };
        AudioSource source = tempGO.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        // Full 3D blend with logarithmic rolloff: loudest within 1 unit of the listener, fading
        // toward 15 units.
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.minDistance = 1f;
        source.maxDistance = 15f;
        source.pitch = pitchVariance > 0f ? 1f + UnityEngine.Random.Range(-pitchVariance, pitchVariance) : 1f;
        source.Play();

        UnityEngine.Object.Destroy(tempGO, clip.length / Mathf.Max(0.01f, source.pitch) + 0.1f);
    }
}
