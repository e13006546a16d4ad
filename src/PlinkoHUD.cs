/*
 * Keeps the Plinko ball counter current and hides other UI. On enable, it subscribes
 * RefreshBallCount to the run data's currency event, hides the launch and skip buttons, hides
 * currency-looking texts, and draws the count once. OnDisable removes the listener.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// HUD in PlinkoScene.
/// Shows the ball count; hides the launch and skip buttons.
/// </summary>
public class PlinkoHUD : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private RunData runData;
    [SerializeField] private PlinkoManager plinkoManager;

    [Header("UI Elements")]
    [SerializeField] private TextMeshProUGUI ballCountLabel;
    [SerializeField] private Button launchButton;
    [SerializeField] private Button skipButton;

    private TextMeshProUGUI skipHintLabel;

    private void OnEnable()
    {
        if (runData != null)
        {
            runData.onCurrencyChanged.AddListener(RefreshBallCount);
        }

        if (launchButton != null) { launchButton.gameObject.SetActive(false); }
        if (skipButton != null) { skipButton.gameObject.SetActive(false); }

        // Hide any leftover currency displays
        HidePlinkoCurrencyTexts();

        // Drawn immediately, so the label is correct before any currency event fires.
        RefreshBallCount();
    }

    private void OnDisable()
    {
        if (runData != null)
        {
            runData.onCurrencyChanged.RemoveListener(RefreshBallCount);
        }
    }

    private void RefreshBallCount()
    {
        if (ballCountLabel != null && runData != null)
        {
            ballCountLabel.text = $"Balls: {runData.plinkoBallsAvailable}";
        }
    }

    private void HidePlinkoCurrencyTexts()
    {
        Scene scene = SceneManager.GetActiveScene();
        // Acts only in the scene named PlinkoScene.
        if (scene.name != "PlinkoScene") { return; }

        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas == null) { return; }

        // Searches every TextMeshPro text under the parent canvas, inactive ones included.
        var texts = canvas.GetComponentsInChildren<TextMeshProUGUI>(true);
        if (texts == null) { return; }

        foreach (var text in texts)
        {
            if (text == null || text == ballCountLabel) { continue; }
            string lower = text.text != null ? text.text.ToLowerInvariant() : string.Empty;
            // Matches on lower-cased content as it reads at this moment, so "C: 40" is hidden
            // while "Balls: 3" is not; the ball label itself is always skipped.
            if (lower.Contains("¢") || lower.StartsWith("c:") || lower.Contains("currency"))
            {
                text.gameObject.SetActive(false);
            }
        }
    }
}
