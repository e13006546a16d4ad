using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton. Owns scene transitions and orchestrates round flow.
/// Attach to an empty GameObject in the bootstrap/main scene.
/// </summary>
public class GameManager : MonoBehaviour
{
    private const string ShooterSceneName = "ShooterScene";
    private const string PlinkoSceneName  = "PlinkoScene";

    [Header("Data")]
    [SerializeField] private RunData runData;

    private bool roundCompleteInProgress;
    /// <summary>
    /// Static so it outlives any one GameManager. ResetStatics clears it at play start when domain
    /// reload is off, so ResetRun still runs in the next session.
    /// </summary>
    private static bool hasInitialized;

    public static GameManager Instance { get; private set; }

    public RunData GetRunData() => runData;

    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        hasInitialized = false;
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Duplicates return before this line, so only the live instance subscribes; OnDestroy
        // unsubscribes only that one.
        SceneManager.sceneLoaded += OnSceneLoaded;

        // Ensure MusicManager exists persistently
        if (Object.FindAnyObjectByType<MusicManager>() == null)
        {
            GameObject musicGO = new GameObject("MusicManager");
            musicGO.AddComponent<MusicManager>();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void Start()
    {
        // For direct Play testing from a non-boot scene.
        if (!hasInitialized)
        {
            hasInitialized = true;
            runData.ResetRun();
        }
    }

    // ── Round flow ─────────────────────────────────────────────────────────

    /// <summary>Call when all waves are cleared.</summary>
    public void OnRoundComplete()
    {
        // Ignores repeat calls while the message, fade or delay runs. OnSceneLoaded clears the
        // flag.
        if (roundCompleteInProgress) return;
        // A player who died with the round's last enemy has ended the run, until Restart.
        if (GameOverScreen.Instance != null && GameOverScreen.Instance.IsShowing) return;

        roundCompleteInProgress = true;
        AudioManager.Play(AudioManager.SFX.Victory);

        // Captured before round++ so the message names the round just finished.
        int completedRound = runData != null ? runData.round : 1;
        // Currency converts first. The minimum then guarantees at least one ball even with under
        // 10 currency.
        runData.ConvertCurrencyToBalls();
        runData.EnsureMinimumPlinkoBalls(1);
        runData.round++;

        TransitionManager fx = TransitionManager.Instance;
        if (fx != null)
        {
            fx.ShowMessageThenFadeToBlackAndCall(
                $"ROUND {completedRound} COMPLETE",
                4f,
                LoadPlinkoScene);
        }
        else
        {
            StartCoroutine(LoadPlinkoAfterDelay(4f));
        }
    }

    private IEnumerator LoadPlinkoAfterDelay(float delaySeconds)
    {
        // Realtime wait, so the delay still ends when timeScale is 0.
        yield return new WaitForSecondsRealtime(delaySeconds);
        LoadPlinkoScene();
    }

    /// <summary>Call when Plinko session is over (balls spent and coroutines done).</summary>
    public void OnPlinkoComplete()
    {
        runData.TakeSnapshot();
        ScaleEnemyDifficulty();
        LoadShooterScene();
    }

    /// <summary>Called by whatever hurts the player when health reaches 0.</summary>
    public void OnGameOver()
    {
        AudioManager.Play(AudioManager.SFX.GameOver);
        GameOverScreen gameOverScreen = Object.FindAnyObjectByType<GameOverScreen>();
        if (gameOverScreen != null)
        {
            gameOverScreen.Show();
            return;
        }

        // Safe fallback if the game-over UI prefab was not attached.
        runData.ResetRun();
        LoadShooterScene();
    }

    // ── Scene loading ──────────────────────────────────────────────────────

    private void LoadPlinkoScene()
    {
        SceneManager.LoadScene(PlinkoSceneName);
    }

    private void LoadShooterScene()
    {
        SceneManager.LoadScene(ShooterSceneName);
    }

    private void ScaleEnemyDifficulty()
    {
        // Each Plinko session adds difficulty: 1.5 speed and 10 enemies become 2.5 and 16 after
        // two sessions.
        runData.enemyMoveSpeed += 0.5f;
        runData.enemiesPerRound += 3;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // timeScale carries across scene loads, so a scene left at 0 would start frozen.
        if (Time.timeScale <= 0f)
            Time.timeScale = 1f;

        roundCompleteInProgress = false;

        if (scene.name == ShooterSceneName)
            AudioManager.Play(AudioManager.SFX.RoundStart, 0.8f);

        // FindObjectsSortMode.None is unsorted, so which EventSystem survives depends on find
        // order.
        EventSystem[] eventSystems = Object.FindObjectsByType<EventSystem>(FindObjectsSortMode.None);
        if (eventSystems == null || eventSystems.Length <= 1)
            return;

        // Keep one EventSystem and remove extras so UI button clicks/drags
        // are not ignored after cross-scene loads.
        for (int i = 1; i < eventSystems.Length; i++)
        {
            if (eventSystems[i] != null)
                Destroy(eventSystems[i].gameObject);
        }
    }
}
