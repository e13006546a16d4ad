using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Summary panel at the end of the Plinko phase. PlinkoManager calls Show; it lists each stat as it
/// was at the last snapshot beside its value now, so the round's upgrades stand out. Continue
/// hands back to GameManager, which takes the next snapshot and loads the next round.
/// </summary>
public class SummaryScreen : MonoBehaviour
{
    [Header("Panel")]
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI label;

    [Header("Buttons")]
    [SerializeField] private Button continueButton;

    [Header("Data")]
    [SerializeField] private RunData runData;

    private void Awake()
    {
        if (panel != null) { panel.SetActive(false); }
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable, so repeated enabling never registers
    /// the same handler twice.
    /// </summary>
    private void OnEnable()
    {
        if (continueButton != null) { continueButton.onClick.AddListener(OnContinue); }
    }

    private void OnDisable()
    {
        if (continueButton != null) { continueButton.onClick.RemoveListener(OnContinue); }
    }

    public void Show()
    {
        if (label != null) { label.text = BuildSummary(); }
        if (panel != null) { panel.SetActive(true); }
    }

    private void OnContinue()
    {
        // Hidden first, so the button cannot be pressed again before the scene changes.
        if (panel != null) { panel.SetActive(false); }
        GameManager.Instance?.OnPlinkoComplete();
    }

    /// <summary>One line per stat: "Name: before -> now".</summary>
    private string BuildSummary()
    {
        if (runData == null) { return "PLINKO SUMMARY"; }

        // GameManager advanced round when the shooter round ended, so it already names the next one.
        var sb = new StringBuilder();
        sb.AppendLine("PLINKO SUMMARY");
        sb.AppendLine($"Next round: {runData.round}");
        sb.AppendLine($"Score: {runData.score}");
        sb.AppendLine();
        AppendLine(sb, "Fire rate", runData.snapshotFireRate, runData.playerFireRate);
        AppendLine(sb, "Move speed", runData.snapshotMoveSpeed, runData.playerMoveSpeed);
        AppendLine(sb, "Max health", runData.snapshotMaxHealth, runData.playerMaxHealth);
        AppendLine(sb, "Score per kill", runData.snapshotScorePerKill, runData.scorePerKill);
        AppendLine(sb, "Weapon", runData.snapshotEquippedWeaponIndex, runData.equippedWeaponIndex);
        AppendLine(sb, "Weapons unlocked", runData.snapshotUnlockedWeaponCount,
            runData.unlockedWeaponIndices != null ? runData.unlockedWeaponIndices.Count : 0);
        AppendLine(sb, "Damage", runData.snapshotPlayerDamage, runData.playerDamage);
        AppendLine(sb, "Health regen", runData.snapshotHealthRegenPerSecond, runData.healthRegenPerSecond);
        AppendLine(sb, "Drop multiplier", runData.snapshotPickupDropMultiplier, runData.pickupDropMultiplier);
        AppendLine(sb, "Bullet size", runData.snapshotBulletSizeMultiplier, runData.bulletSizeMultiplier);
        AppendLine(sb, "Hitbox", runData.snapshotEnemyHitboxMultiplier, runData.enemyHitboxMultiplier);
        return sb.ToString().TrimEnd();
    }

    private static void AppendLine(StringBuilder sb, string name, float before, float now)
    {
        sb.AppendLine($"{name}: {before:0.##} -> {now:0.##}");
    }

    private static void AppendLine(StringBuilder sb, string name, int before, int now)
    {
        sb.AppendLine($"{name}: {before} -> {now}");
    }
}
