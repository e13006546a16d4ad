/*
 * Keeps one looping music track playing across scene loads and crossfades it when the scene
 * changes. Awake makes this the persistent single instance, creates a silent looping AudioSource,
 * loads both tracks and subscribes to sceneLoaded. The handler picks the shooter or plinko track,
 * or fades out on the main menu. PlayMusic and StopMusic each cancel the running fade coroutine
 * before starting their own, and fadingOut records whether a stop is still under way.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
    public static MusicManager Instance { get; private set; }

    private AudioSource audioSource;

    private AudioClip shooterMusic;
    private AudioClip plinkoMusic;

    private Coroutine fadeRoutine;
    private bool fadingOut;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        // Starting at zero volume means the first fade-out loop is skipped and the first track
        // simply fades in.
        audioSource.volume = 0f;

        // Tracks are loaded from Resources.
        shooterMusic = Resources.Load<AudioClip>("Audio/music_shooter");
        plinkoMusic = Resources.Load<AudioClip>("Audio/music_plinko");

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "ShooterScene")
        {
            PlayMusic(shooterMusic);
        }
        else if (scene.name == "PlinkoScene")
        {
            PlayMusic(plinkoMusic);
        }
        else if (scene.name == "MainMenuScene")
        {
            StopMusic();
        }
    }

    public void StopMusic()
    {
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadingOut = true;
        fadeRoutine = StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut()
    {
        float fadeOutTime = 0.5f;
        float startVolume = audioSource.volume;

        while (audioSource.volume > 0)
        {
            // Subtracts a fixed share of the starting volume each frame, so any starting level
            // reaches zero in about 0.5 s of real time, even while timeScale is 0.
            audioSource.volume -= startVolume * Time.unscaledDeltaTime / fadeOutTime;
            yield return null;
        }

        audioSource.volume = 0;
        audioSource.Stop();
        audioSource.clip = null;
        fadingOut = false;
    }

    public void PlayMusic(AudioClip clip)
    {
        if (clip == null) return;
        // No restart for the same clip, so reloading the shooter scene keeps the track position;
        // a stop still fading out is replaced, or it would silence the track.
        if (audioSource.clip == clip && audioSource.isPlaying && !fadingOut) return; // Already playing

        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadingOut = false;
        fadeRoutine = StartCoroutine(FadeToNewTrack(clip));
    }

    private IEnumerator FadeToNewTrack(AudioClip newClip)
    {
        float fadeOutTime = 0.2f;
        float fadeInTime = 1.0f;
        float startVolume = audioSource.volume;

        // At volume 0, as on the first track, this loop is skipped and the new clip starts at
        // once.
        while (audioSource.volume > 0)
        {
            audioSource.volume -= startVolume * Time.deltaTime / fadeOutTime;
            yield return null;
        }

        audioSource.Stop();
        audioSource.clip = newClip;
        audioSource.Play();

        while (audioSource.volume < 0.5f)
        {
            // Rises at 0.5 per second of scaled time, so from silence it reaches 0.5 in 1 s; the
            // assignment after the loop trims any overshoot.
            audioSource.volume += 0.5f * Time.deltaTime / fadeInTime;
            yield return null;
        }

        audioSource.volume = 0.5f;
    }
}
