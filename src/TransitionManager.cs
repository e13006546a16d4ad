using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen message and fade to black between phases, e.g. "ROUND 1 COMPLETE" before the
/// Plinko scene. Like BossHealthBar it builds its own overlay canvas on Awake, so the scene only
/// needs this component. Lives in ShooterScene; GameManager reaches it through Instance.
/// </summary>
public class TransitionManager : MonoBehaviour
{
    public static TransitionManager Instance { get; private set; }

    [Header("Overlay")]
    [Tooltip("Above the HUD, the pause and game-over panels and the boss bar, so the fade covers everything.")]
    [SerializeField] private int sortingOrder = 200;

    [Header("Message")]
    [SerializeField] private float messageFontSize = 72f;
    [SerializeField] private Color messageColor = new Color(1f, 0.85f, 0.15f, 1f);

    [Header("Fade")]
    [Tooltip("Seconds (unscaled) for the black image to go from clear to opaque.")]
    [SerializeField] private float fadeDuration = 0.5f;

    private TextMeshProUGUI messageLabel;
    private Image fadeImage;

    private void Awake()
    {
        Instance = this;
        BuildOverlay();
    }

    private void OnDestroy()
    {
        // Only the live instance clears the reference, so a stale one cannot wipe a newer one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Shows the message for the given seconds, fades the screen to black, then calls onBlack
    /// (typically a scene load). Runs in unscaled time, so a time scale of 0 cannot stall it.
    /// </summary>
    public void ShowMessageThenFadeToBlackAndCall(string message, float seconds, System.Action onBlack)
    {
        StartCoroutine(MessageThenFade(message, seconds, onBlack));
    }

    private IEnumerator MessageThenFade(string message, float seconds, System.Action onBlack)
    {
        messageLabel.text = message;
        messageLabel.gameObject.SetActive(true);

        // Realtime, as GameManager's fallback wait is.
        yield return new WaitForSecondsRealtime(seconds);

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            yield return null;
            elapsed += Time.unscaledDeltaTime;
            SetFadeAlpha(Mathf.Clamp01(elapsed / fadeDuration));
        }

        // Snaps to opaque in case the duration is zero or the last frame stopped short.
        SetFadeAlpha(1f);
        onBlack?.Invoke();
    }

    private void SetFadeAlpha(float alpha)
    {
        Color c = fadeImage.color;
        c.a = alpha;
        fadeImage.color = c;
    }

    /// <summary>Builds the overlay canvas: a centred message label under a full-screen black image.</summary>
    private void BuildOverlay()
    {
        var canvasGo = new GameObject("TransitionCanvas");
        canvasGo.transform.SetParent(transform);
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        canvasGo.AddComponent<CanvasScaler>();
        // No GraphicRaycaster: nothing here is clickable, and the overlay must not swallow clicks
        // meant for the panels beneath it.

        var labelGo = new GameObject("TransitionMessage");
        labelGo.transform.SetParent(canvasGo.transform, false);
        messageLabel = labelGo.AddComponent<TextMeshProUGUI>();
        messageLabel.fontSize = messageFontSize;
        messageLabel.fontStyle = FontStyles.Bold;
        messageLabel.color = messageColor;
        messageLabel.alignment = TextAlignmentOptions.Center;
        messageLabel.enableWordWrapping = false;
        messageLabel.raycastTarget = false;
        RectTransform labelRect = labelGo.GetComponent<RectTransform>();
        labelRect.anchorMin = new Vector2(0.5f, 0.5f);
        labelRect.anchorMax = new Vector2(0.5f, 0.5f);
        labelRect.pivot = new Vector2(0.5f, 0.5f);
        labelRect.anchoredPosition = Vector2.zero;
        labelRect.sizeDelta = new Vector2(1600f, 200f);
        // Hidden until a message is shown, so no empty label sits on screen.
        labelGo.SetActive(false);

        // The fade image comes after the label, so it draws on top and the message fades out with
        // the rest of the screen.
        var fadeGo = new GameObject("TransitionFade");
        fadeGo.transform.SetParent(canvasGo.transform, false);
        fadeImage = fadeGo.AddComponent<Image>();
        fadeImage.color = new Color(0f, 0f, 0f, 0f);
        fadeImage.raycastTarget = false;
        RectTransform fadeRect = fadeGo.GetComponent<RectTransform>();
        fadeRect.anchorMin = Vector2.zero;
        fadeRect.anchorMax = Vector2.one;
        fadeRect.offsetMin = Vector2.zero;
        fadeRect.offsetMax = Vector2.zero;
    }
}
