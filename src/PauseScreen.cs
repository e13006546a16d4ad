/*
 * Pauses and resumes the shooter scene. Update watches Escape, and TogglePause switches between
 * Pause, which stops time, frees the cursor and shows the panel, and Resume, which undoes all
 * three and locks the cursor, unless the game-over screen is showing. Button listeners are added
 * in OnEnable and removed in OnDisable. Restart resets run data and reloads the shooter scene;
 * Quit also stops the music and destroys the AudioManager and GameManager objects before loading
 * the main menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Pause panel in ShooterScene. Toggle with Escape.
/// Resume, Restart, Quit.
/// </summary>
public class PauseScreen : MonoBehaviour
{
    private const string ShooterSceneName = "ShooterScene";

    [Header("Panel")]
    [SerializeField] private GameObject panel;

    [Header("Buttons")]
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button quitButton;

    [Header("Data")]
    [SerializeField] private RunData runData;

    /// <summary>
    /// Tracks whether the panel is open; each newly loaded scene gets a new instance that starts
    /// unpaused.
    /// </summary>
    private bool isPaused;

    private void OnEnable()
    {
        if (resumeButton != null) { resumeButton.onClick.AddListener(Resume); }
        if (restartButton != null) { restartButton.onClick.AddListener(OnRestart); }
        if (quitButton != null) { quitButton.onClick.AddListener(OnQuit); }
    }

    private void OnDisable()
    {
        if (resumeButton != null) { resumeButton.onClick.RemoveListener(Resume); }
        if (restartButton != null) { restartButton.onClick.RemoveListener(OnRestart); }
        if (quitButton != null) { quitButton.onClick.RemoveListener(OnQuit); }
    }

    private void Update()
    {
        // This works even at time scale 0, because Update still runs and key presses are not
        // time-scaled.
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // Don't open pause screen if the game-over screen is visible.
            TogglePause();
        }
    }

    private void TogglePause()
    {
        if (GameOverScreen.Instance != null && GameOverScreen.Instance.IsShowing)
        {
            return;
        }

        if (isPaused)
        {
            Resume();
        }
        else
        {
            Pause();
        }
    }

    private void Pause()
    {
        isPaused = true;
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        panel.SetActive(true);
    }

    /// <summary>
    /// Public so the resume button and other code can close the panel, handing the locked cursor
    /// back to play.
    /// </summary>
    public void Resume()
    {
        isPaused = false;
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        panel.SetActive(false);
    }

    private void OnRestart()
    {
        // Time scale is global and survives scene loads, so it is set back to 1 before leaving a
        // paused scene.
        Time.timeScale = 1f;
        runData?.ResetRun();
        SceneManager.LoadScene(ShooterSceneName);
    }

    private void OnQuit()
    {
        Time.timeScale = 1f;
        runData?.ResetRun();
        if (MusicManager.Instance != null)
        {
            MusicManager.Instance.StopMusic();
        }
        AudioManager audioManager = Object.FindAnyObjectByType<AudioManager>();
        if (audioManager != null)
        {
            Destroy(audioManager.gameObject);
        }
        if (GameManager.Instance != null)
        {
            Destroy(GameManager.Instance.gameObject);
        }
        SceneManager.LoadScene("MainMenuScene");
    }
}
