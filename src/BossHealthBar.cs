using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple always-visible boss health bar built with Unity UI. On Awake it creates
/// a screen-space overlay Canvas (unless one already exists among the children)
/// with a filled Image that mirrors the bound boss's GetHealthPercent and a label
/// showing current and maximum health.
/// </summary>
public class BossHealthBar : MonoBehaviour
{
    // The boss whose health this bar displays.
    private BossController boss;
    private Image fill;
    private Text label;

    /// <summary>Bind this bar to a specific boss and refresh immediately.</summary>
    public void SetBoss(BossController b)
    {
        boss = b;
        Refresh();
    }

    /// <summary>Refresh fill + label from current boss state.</summary>
    public void Refresh()
    {
        // Refresh runs every frame, including before SetBoss and before Awake has built the fill,
        // so both of these calls do nothing until a boss and a fill exist.
        if (boss == null || fill == null) return;
        fill.fillAmount = boss.GetHealthPercent();
        if (label != null)
            label.text = $"BOSS  {boss.GetCurrentHealth()} / {boss.GetMaxHealth()}";
    }

    // Per-frame update so the bar reacts to hits without any event subscription.
    private void Update() { Refresh(); }

    /// <summary>Build a simple screen-space canvas with a red fill bar at the top of the screen.</summary>
    private void Awake()
    {
        // An existing child Canvas is reused as it is. Only a newly created one is forced to
        // overlay mode with sortingOrder 50.
        var c = GetComponentInChildren<Canvas>();
        if (c == null)
        {
            var go = new GameObject("BossHealthCanvas");
            go.transform.SetParent(transform);
            c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 50;
            go.AddComponent<CanvasScaler>();
            go.AddComponent<GraphicRaycaster>();
        }

        if (fill != null) { return; }
        var bgGo = new GameObject("BossBarBG");
        bgGo.transform.SetParent(c.transform, false);
        var bg = bgGo.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.7f);
        RectTransform bgRect = bgGo.GetComponent<RectTransform>();
        // Top-centre anchors and pivot put the bar's top edge 80 units below the top of the
        // screen, at 600x40 wide.
        bgRect.anchorMin = new Vector2(0.5f, 1f);
        bgRect.anchorMax = new Vector2(0.5f, 1f);
        bgRect.pivot     = new Vector2(0.5f, 1f);
        bgRect.anchoredPosition = new Vector2(0f, -80f);
        bgRect.sizeDelta = new Vector2(600f, 40f);

        var fillGo = new GameObject("BossBarFill");
        fillGo.transform.SetParent(bgGo.transform, false);
        fill = fillGo.AddComponent<Image>();
        fill.color = new Color(0.8f, 0.1f, 0.1f, 1f);
        // A Filled image crops from the left by fillAmount, so 0.25 shows a quarter of the width.
        // Cropping only applies once a sprite is assigned, which the generated texture provides.
        fill.type = Image.Type.Filled;
        fill.fillMethod = Image.FillMethod.Horizontal;
        fill.fillAmount = 1f;
        // Use a 1x1 white texture so no asset reference is needed.
        var tex = new Texture2D(1, 1); tex.SetPixel(0, 0, Color.white); tex.Apply();
        fill.sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.one * 0.5f);
        RectTransform fillRect = fillGo.GetComponent<RectTransform>();
        fillRect.anchorMin = new Vector2(0f, 0f);
        fillRect.anchorMax = new Vector2(1f, 1f);
        // The 4-unit inset on every side leaves a dark border: at 600x40 the fill is 592x32.
        fillRect.offsetMin = new Vector2(4f, 4f);
        fillRect.offsetMax = new Vector2(-4f, -4f);

        var txtGo = new GameObject("BossLabel");
        txtGo.transform.SetParent(bgGo.transform, false);
        label = txtGo.AddComponent<Text>();
        label.text = "BOSS";
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.fontSize = 22;
        label.color = Color.white;
        label.alignment = TextAnchor.MiddleCenter;
        label.fontStyle = FontStyle.Bold;
        RectTransform txtRect = txtGo.GetComponent<RectTransform>();
        // The label stretches over the whole background, so MiddleCenter centres the text on the
        // bar.
        txtRect.anchorMin = Vector2.zero;
        txtRect.anchorMax = Vector2.one;
        txtRect.offsetMin = Vector2.zero;
        txtRect.offsetMax = Vector2.zero;
    }
}
