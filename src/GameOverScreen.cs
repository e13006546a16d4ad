using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Game-over panel in ShooterScene. GameManager.OnGameOver finds it and calls Show; Restart starts
/// a new run. The panel must be a child: this object stays active so FindAnyObjectByType finds it.
/// </summary>
public class GameOverScreen : MonoBehaviour
{
    /// <summary>
    /// This name must match the shooter scene's name in the build settings, or the restart load
    /// fails.
    /// </summary>
    private const string ShooterSceneName = "ShooterScene";

    public static GameOverScreen Instance { get; private set; }

    [Header("Panel")]
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI label;

    [Header("Buttons")]
    [SerializeField] private Button restartButton;

    [Header("Data")]
    [SerializeField] private RunData runData;

    /// <summary>PauseScreen reads this, so Escape cannot unfreeze time underneath the panel.</summary>
    public bool IsShowing { get; private set; }

    private void Awake()
    {
        Instance = this;
        if (panel != null) { panel.SetActive(false); }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable, so repeated enabling never registers
    /// the same handler twice.
    /// </summary>
    private void OnEnable()
    {
        if (restartButton != null) { restartButton.onClick.AddListener(OnRestart); }
    }

    private void OnDisable()
    {
        if (restartButton != null) { restartButton.onClick.RemoveListener(OnRestart); }
    }

    /// <summary>Freezes the game, frees the cursor and shows the round reached and the score.</summary>
    public void Show()
    {
        IsShowing = true;
        // Enemies, spawns and the player stop; the buttons still work at a time scale of 0.
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (label != null)
        {
            label.text = runData != null
                ? $"GAME OVER\nRound {runData.round}\nScore {runData.score}"
                : "GAME OVER";
        }
        if (panel != null) { panel.SetActive(true); }
    }

    /// <summary>Does what GameManager's fallback does when there is no game-over screen.</summary>
    private void OnRestart()
    {
        // Time scale is restored before the load, because Time.timeScale carries over between
        // scenes.
        Time.timeScale = 1f;
        runData?.ResetRun();
        SceneManager.LoadScene(ShooterSceneName);
    }
}
