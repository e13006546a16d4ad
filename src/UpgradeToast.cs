using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short on-screen note after a purchase ("+20 Ammo", "Bought AK-47"). Show makes a throwaway
/// object that builds its own overlay canvas, as BossHealthBar does, fades the text out near the
/// end and destroys itself. Runs in unscaled time, so a paused game does not keep it up.
/// </summary>
public class UpgradeToast : MonoBehaviour
{
    /// <summary>Above the HUD and the shop panel, below TransitionManager's fade (200).</summary>
    private const int SortingOrder = 150;
    private const float FontSize = 40f;
    /// <summary>Seconds at the end of the toast over which the text fades out.</summary>
    private const float FadeOutTime = 0.5f;
    // A Color cannot be const; readonly keeps it fixed all the same.
    private static readonly Color TextColor = new Color(0.55f, 1f, 0.45f, 1f);

    /// <summary>The newest toast replaces the one on screen, so quick purchases do not stack on one spot.</summary>
    private static UpgradeToast current;

    private TextMeshProUGUI label;
    private float duration;
    private float elapsed;

    /// <summary>Shows the message for duration seconds (unscaled), then removes it.</summary>
    public static void Show(string message, float duration)
    {
        if (current != null)
        {
            Destroy(current.gameObject);
        }

        var go = new GameObject("UpgradeToast");
        current = go.AddComponent<UpgradeToast>();
        current.duration = duration;
        current.Build(message);
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }

    private void Update()
    {
        elapsed += Time.unscaledDeltaTime;

        // The fade never takes longer than the toast itself.
        float fade = Mathf.Min(FadeOutTime, duration);
        float fadeStart = duration - fade;
        if (fade > 0f && elapsed > fadeStart)
        {
            Color c = label.color;
            c.a = 1f - Mathf.Clamp01((elapsed - fadeStart) / fade);
            label.color = c;
        }

        if (elapsed >= duration)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>Builds the overlay canvas and a label near the top centre of the screen.</summary>
    private void Build(string message)
    {
        var canvasGo = new GameObject("ToastCanvas");
        canvasGo.transform.SetParent(transform);
        Canvas canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = SortingOrder;
        canvasGo.AddComponent<CanvasScaler>();
        // No GraphicRaycaster: the toast must not catch clicks meant for the shop buttons beneath.

        var labelGo = new GameObject("ToastLabel");
        labelGo.transform.SetParent(canvasGo.transform, false);
        label = labelGo.AddComponent<TextMeshProUGUI>();
        label.text = message;
        label.fontSize = FontSize;
        label.fontStyle = FontStyles.Bold;
        label.color = TextColor;
        label.alignment = TextAlignmentOptions.Center;
        label.enableWordWrapping = false;
        label.raycastTarget = false;
        RectTransform rt = labelGo.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 1f);
        rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, -160f);
        rt.sizeDelta = new Vector2(900f, 80f);
    }
}
