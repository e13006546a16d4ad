/*
 * Builds a black-market panel at runtime on the first Canvas found. It lets the player spend
 * runData.plinkoBallsAvailable, the same stock PlinkoManager drops from, on weapons, ammo and
 * hearts. E toggles the panel with an animated slide and fade, and the static IsOpen flag tells
 * PlinkoManager to stop aiming and dropping while it is open. Refresh rewrites the ball label and
 * each button's interactable state after BuildUI, after every purchase and on runData's currency,
 * ammo and health events, which Start subscribes and OnDestroy removes. If no Canvas exists,
 * nothing is built and toggling does nothing.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Black-market kiosk during the Plinko phase (press E to toggle). Spend surviving plinko balls on guns or knife cheaply.
/// </summary>
public class PlinkoShop : MonoBehaviour
{
    /// <summary>
    /// Static so PlinkoManager can read it without a reference. Because it outlives this component,
    /// Start and OnDestroy reset it so a leftover true can't block the next round.
    /// </summary>
    public static bool IsOpen { get; private set; }

    /// <summary>
    /// Costs are counted in plinko balls. The two indices are passed to runData.UnlockWeapon and
    /// checked against unlockedWeaponIndices.
    /// </summary>
    private const int AkCost        = 8;
    private const int KnifeCost     = 5;
    private const int AmmoPackCost  = 1;
    private const int HealCost      = 1;
    private const int AmmoPerPurchase = 20;
    private const int AkIndex       = 3;
    private const int KnifeIndex    = 4;

    /// <summary>
    /// If left empty, it is taken from GameManager in Start, which is what happens for a shop
    /// created by PlinkoManager.EnsureShop.
    /// </summary>
    [SerializeField] private RunData runData;

    private GameObject panel;
    private RectTransform panelRt;
    private CanvasGroup panelGroup;
    private Image bgOverlay;
    private TextMeshProUGUI hintLabel;
    private TextMeshProUGUI ballsLabel;
    private Button buyAkButton;
    private Button buyKnifeButton;
    private Button buyAmmoButton;
    private Button buyHealthButton;
    /// <summary>
    /// Instance copy of the open state; Toggle flips it and mirrors it into IsOpen.
    /// </summary>
    private bool isOpen;
    /// <summary>
    /// The running open or close animation, kept so the next toggle can stop it first.
    /// </summary>
    private Coroutine animRoutine;

    private void Start()
    {
        IsOpen = false;
        isOpen = false;
        if (runData == null && GameManager.Instance != null)
        {
            runData = GameManager.Instance.GetRunData();
        }

        // BuildUI must run before Refresh, which writes to the label and buttons it creates.
        BuildUI();
        Refresh();

        if (runData != null)
        {
            runData.onCurrencyChanged.AddListener(Refresh);
            runData.onAmmoChanged.AddListener(Refresh);
            runData.onHealthChanged.AddListener(Refresh);
        }
    }

    private void OnDestroy()
    {
        IsOpen = false;
        if (runData != null)
        {
            runData.onCurrencyChanged.RemoveListener(Refresh);
            runData.onAmmoChanged.RemoveListener(Refresh);
            runData.onHealthChanged.RemoveListener(Refresh);
        }
    }

    private void Update()
    {
        if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            Toggle();
        }
    }

    private void Toggle()
    {
        // Without a Canvas, BuildUI leaves panel null, so E is ignored and IsOpen stays false.
        if (panel == null) return;

        isOpen = !isOpen;
        IsOpen = isOpen;

        // Stopping the previous animation keeps two coroutines from writing to the panel at once;
        // the new one starts from wherever the old one stopped.
        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
        }
        animRoutine = StartCoroutine(AnimatePanel(isOpen));
    }

    private IEnumerator AnimatePanel(bool open)
    {
        if (open)
        {
            // When opening, both objects are activated first so the slide is visible; when
            // closing, they are deactivated only after the fade ends.
            panel.SetActive(true);
            bgOverlay.gameObject.SetActive(true);
        }
        float duration = 0.3f;
        float elapsed = 0f;
        // Start values are read from the current state, so reversing mid-animation continues from
        // there instead of jumping.
        Vector2 startPos = panelRt.anchoredPosition;
        Vector2 endPos = open ? Vector2.zero : new Vector2(0, -800f);
        float startAlpha = panelGroup.alpha;
        float endAlpha = open ? 1f : 0f;
        float startBgAlpha = bgOverlay.color.a;
        float endBgAlpha = open ? 0.85f : 0f;

        while (elapsed < duration)
        {
            // Unscaled time keeps the animation at the same speed even when Time.timeScale is
            // slowed or zero.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            // EaseOutCubic for open, EaseIn for close
            float curve = open ? 1f - Mathf.Pow(1f - t, 3f) : t * t;
            
            // Only the position uses the eased curve, while both alphas use linear t. At t = 0.5,
            // opening has moved 87.5% of the way (1 − 0.5³) and closing 25% (0.5²), while alpha is
            // halfway in either case.
            panelRt.anchoredPosition = Vector2.Lerp(startPos, endPos, curve);
            panelGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, t);
            
            var c = bgOverlay.color;
            c.a = Mathf.Lerp(startBgAlpha, endBgAlpha, t);
            bgOverlay.color = c;
            
            yield return null;
        }

        panelRt.anchoredPosition = endPos;
        panelGroup.alpha = endAlpha;
        var finalC = bgOverlay.color;
        finalC.a = endBgAlpha;
        bgOverlay.color = finalC;

        if (!open)
        {
            panel.SetActive(false);
            bgOverlay.gameObject.SetActive(false);
        }
    }

    private void BuildUI()
    {
        // Only the first Canvas found is used, and all shop UI is parented to it.
        Canvas canvas = Object.FindAnyObjectByType<Canvas>();
        if (canvas == null) return;

        // Hint label always visible while in Plinko
        GameObject hintGo = new GameObject("ShopHint", typeof(RectTransform));
        hintGo.transform.SetParent(canvas.transform, false);
        hintLabel = hintGo.AddComponent<TextMeshProUGUI>();
        hintLabel.fontSize  = 28f;
        hintLabel.fontStyle = FontStyles.Bold;
        hintLabel.alignment = TextAlignmentOptions.BottomRight;
        hintLabel.color     = new Color(1f, 0.85f, 0.15f, 1f);
        hintLabel.raycastTarget = false;
        RectTransform hintRt = hintGo.GetComponent<RectTransform>();
        // Anchor and pivot sit at the bottom-right corner, so the hint stays 30 pixels in from the
        // right and bottom edges.
        hintRt.anchorMin        = new Vector2(1f, 0f);
        hintRt.anchorMax        = new Vector2(1f, 0f);
        hintRt.pivot            = new Vector2(1f, 0f);
        hintRt.anchoredPosition = new Vector2(-30f, 30f);
        hintRt.sizeDelta        = new Vector2(360f, 50f);
        hintLabel.text          = "SHOP (E)";

        // Overlay
        GameObject overlayGo = new GameObject("ShopOverlay", typeof(RectTransform), typeof(Image));
        overlayGo.transform.SetParent(canvas.transform, false);
        RectTransform overlayRt = overlayGo.GetComponent<RectTransform>();
        // Stretched over the whole canvas. As a raycast target it catches clicks around the panel,
        // so PlinkoManager's pointer-over-UI check refuses drops while it is shown.
        overlayRt.anchorMin = Vector2.zero;
        overlayRt.anchorMax = Vector2.one;
        overlayRt.sizeDelta = Vector2.zero;
        bgOverlay = overlayGo.GetComponent<Image>();
        bgOverlay.color = new Color(0f, 0f, 0f, 0f);
        bgOverlay.raycastTarget = true;
        overlayGo.SetActive(false);

        // Panel
        panel = new GameObject("ShopPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(CanvasGroup));
        // The panel is a child of the overlay, so the overlay must be active for the panel to
        // show.
        panel.transform.SetParent(overlayGo.transform, false);
        panelRt = panel.GetComponent<RectTransform>();
        panelRt.anchorMin = new Vector2(0.5f, 0.5f);
        panelRt.anchorMax = new Vector2(0.5f, 0.5f);
        panelRt.pivot     = new Vector2(0.5f, 0.5f);
        panelRt.sizeDelta = new Vector2(700f, 450f);
        panelRt.anchoredPosition = new Vector2(0f, -800f); // Start off-screen
        panelGroup = panel.GetComponent<CanvasGroup>();
        // Alpha 0 and y −800 match AnimatePanel's closed end state, so the first open slides up
        // from below.
        panelGroup.alpha = 0f;
        panel.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.15f, 0.95f);

        // Title
        TextMeshProUGUI title = MakeLabel(panel.transform, "Title", "BLACK MARKET", 48, new Vector2(0f, 160f));
        title.alignment = TextAlignmentOptions.Center;
        title.fontStyle = FontStyles.Bold;
        title.color = new Color(1f, 0.85f, 0.15f, 1f);

        TextMeshProUGUI subtitle = MakeLabel(panel.transform, "EHint", "Press (E) to close", 20, new Vector2(0f, 120f));
        subtitle.alignment = TextAlignmentOptions.Center;
        subtitle.color = new Color(0.7f, 0.7f, 0.7f, 1f);

        // Balls available
        ballsLabel = MakeLabel(panel.transform, "Balls", "Available Balls: 0", 28, new Vector2(0f, 60f));
        ballsLabel.alignment = TextAlignmentOptions.Center;

        // Buttons
        buyAkButton = MakeButton(panel.transform, "BuyAK",
            $"Buy AK-47 ({AkCost} balls)", new Vector2(0f, 10f));
        buyKnifeButton = MakeButton(panel.transform, "BuyKnife",
            $"Buy Knife ({KnifeCost} balls)", new Vector2(0f, -60f));
        buyAmmoButton = MakeButton(panel.transform, "BuyAmmo",
            $"+{AmmoPerPurchase} Ammo ({AmmoPackCost} ball)", new Vector2(-130f, -130f));
        buyHealthButton = MakeButton(panel.transform, "BuyHealth",
            $"+1 Heart ({HealCost} ball)", new Vector2(130f, -130f));

        // Shrink the two heal/ammo buttons to fit side-by-side.
        buyAmmoButton.GetComponent<RectTransform>().sizeDelta   = new Vector2(240f, 55f);
        buyHealthButton.GetComponent<RectTransform>().sizeDelta = new Vector2(240f, 55f);

        buyAkButton.onClick.AddListener(BuyAk);
        buyKnifeButton.onClick.AddListener(BuyKnife);
        buyAmmoButton.onClick.AddListener(BuyAmmo);
        buyHealthButton.onClick.AddListener(BuyHealth);

        // The panel starts inactive; its overlay parent was already deactivated above.
        panel.SetActive(false);
    }

    private void BuyAmmo()
    {
        if (runData == null) return;
        // Each buy method repeats the conditions Refresh uses for interactable, so a click can't
        // spend balls the player doesn't have.
        if (runData.plinkoBallsAvailable < AmmoPackCost) return;

        // One ball buys 20 reserve ammo. Raising onAmmoChanged and onCurrencyChanged lets
        // listeners, including this shop's Refresh, update.
        runData.plinkoBallsAvailable -= AmmoPackCost;
        runData.reserveAmmo          += AmmoPerPurchase;
        runData.onAmmoChanged?.Invoke();
        runData.onCurrencyChanged?.Invoke();
        AudioManager.Play(AudioManager.SFX.Buy, 0.8f, 0f);
        UpgradeToast.Show($"+{AmmoPerPurchase} Ammo", 1.8f);
        Refresh();
    }

    private void BuyHealth()
    {
        if (runData == null) return;
        if (runData.plinkoBallsAvailable < HealCost) return;
        // The purchase is refused at full health, so no ball is spent on a heart that can't be
        // added.
        if (runData.playerHealth >= runData.playerMaxHealth) return;

        runData.plinkoBallsAvailable -= HealCost;
        // Example: health 2 of max 3 becomes 3; Min keeps it from passing the maximum.
        runData.playerHealth          = Mathf.Min(runData.playerHealth + 1, runData.playerMaxHealth);
        runData.onHealthChanged?.Invoke();
        runData.onCurrencyChanged?.Invoke();
        AudioManager.Play(AudioManager.SFX.Buy, 0.8f, 0f);
        UpgradeToast.Show("+1 Heart", 1.8f);
        Refresh();
    }

    /// <summary>
    /// Creates a white, non-clickable 480×50 label centered on its parent and offset by
    /// anchoredPos.
    /// </summary>
    private TextMeshProUGUI MakeLabel(Transform parent, string name, string text, int size, Vector2 anchoredPos)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        TextMeshProUGUI tm = go.AddComponent<TextMeshProUGUI>();
        tm.text      = text;
        tm.fontSize  = size;
        tm.color     = Color.white;
        tm.raycastTarget = false;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot     = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = anchoredPos;
        rt.sizeDelta = new Vector2(480f, 50f);
        return tm;
    }

    private Button MakeButton(Transform parent, string name, string text, Vector2 anchoredPos)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot     = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = anchoredPos;
        rt.sizeDelta = new Vector2(500f, 60f);
        Image bg = go.GetComponent<Image>();
        bg.color = new Color(0.2f, 0.2f, 0.25f, 1f);
        Button btn = go.GetComponent<Button>();
        // Button tints multiply the Image colour, so a white normal tint keeps the dark background
        // as set and the other tints shift it on hover, press and disable.
        ColorBlock colors = btn.colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = new Color(1f, 0.9f, 0.5f, 1f);
        colors.pressedColor = new Color(0.8f, 0.7f, 0.3f, 1f);
        colors.disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        btn.colors = colors;

        TextMeshProUGUI label = MakeLabel(go.transform, "Text", text, 26, Vector2.zero);
        label.alignment = TextAlignmentOptions.Center;
        label.fontStyle = FontStyles.Bold;
        // The label is stretched to fill the button, replacing the fixed size MakeLabel gave it.
        label.rectTransform.anchorMin = Vector2.zero;
        label.rectTransform.anchorMax = Vector2.one;
        label.rectTransform.offsetMin = Vector2.zero;
        label.rectTransform.offsetMax = Vector2.zero;
        return btn;
    }

    private void BuyAk()
    {
        if (runData == null) return;
        // An owned weapon is never bought again, however many balls are available.
        if (runData.unlockedWeaponIndices.Contains(AkIndex)) return;
        if (runData.plinkoBallsAvailable < AkCost) return;

        runData.plinkoBallsAvailable -= AkCost;
        runData.UnlockWeapon(AkIndex);
        // Buying the AK also equips it, while the knife purchase below only unlocks.
        runData.equippedWeaponIndex = AkIndex;
        runData.onCurrencyChanged?.Invoke();
        AudioManager.Play(AudioManager.SFX.Buy, 0.8f, 0f);
        UpgradeToast.Show("Bought AK-47", 2.2f);
        Refresh();
    }

    private void BuyKnife()
    {
        if (runData == null) return;
        if (runData.unlockedWeaponIndices.Contains(KnifeIndex)) return;
        if (runData.plinkoBallsAvailable < KnifeCost) return;

        runData.plinkoBallsAvailable -= KnifeCost;
        runData.UnlockWeapon(KnifeIndex);
        runData.onCurrencyChanged?.Invoke();
        AudioManager.Play(AudioManager.SFX.Buy, 0.8f, 0f);
        UpgradeToast.Show("Bought Knife", 2.2f);
        Refresh();
    }

    private void Refresh()
    {
        // Without runData, the label keeps its initial text and the buttons keep their default
        // interactable state.
        if (runData == null) return;

        if (ballsLabel != null)
        {
            ballsLabel.text = $"Balls: {runData.plinkoBallsAvailable}";
        }

        if (buyAkButton != null)
        {
            // Each rule mirrors the guard in its buy method. For example, with 6 balls and no
            // knife, the knife and ammo buttons are enabled, the heart button is enabled below max
            // health, and the AK button is not.
            buyAkButton.interactable = runData.plinkoBallsAvailable >= AkCost
                                       && !runData.unlockedWeaponIndices.Contains(AkIndex);
        }

        if (buyKnifeButton != null)
        {
            buyKnifeButton.interactable = runData.plinkoBallsAvailable >= KnifeCost
                                          && !runData.unlockedWeaponIndices.Contains(KnifeIndex);
        }

        if (buyAmmoButton != null)
        {
            buyAmmoButton.interactable = runData.plinkoBallsAvailable >= AmmoPackCost;
        }

        if (buyHealthButton != null)
        {
            buyHealthButton.interactable = runData.plinkoBallsAvailable >= HealCost
                                           && runData.playerHealth < runData.playerMaxHealth;
        }
    }
}
