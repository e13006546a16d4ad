/*
 * Holds the whole state of one run in a ScriptableObject asset so it survives scene loads:
 * economy, player stats and upgrades, enemy tuning, ammo, plinko balls and weapon unlocks.
 * ResetRun restores the starting values and ends by calling TakeSnapshot, which copies the current
 * stats into the snapshot fields. The mutating methods change a field and then raise the matching
 * UnityEvent so listeners can refresh; plinko ball changes reuse onCurrencyChanged. Every holder
 * of a reference to the asset reads and writes these same fields.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// ScriptableObject that persists all run state across scene transitions.
/// Create via: Assets > Create > Game > Run Data
/// </summary>
[CreateAssetMenu(fileName = "RunData", menuName = "Game/Run Data")]
public class RunData : ScriptableObject
{
    [Header("Economy")]
    public int currency;
    public int score;
    public int round;

    [Header("Player Stats")]
    public float playerFireRate = 0.25f;
    public float playerMoveSpeed = 5f;
    public int playerMaxHealth = 3;
    public int playerHealth;

    [Header("Combat Upgrades")]
    public int   playerDamage = 1;           // bullet hit damage (base 1)
    [Tooltip("HP per second. 0 = none.")]
    public float healthRegenPerSecond;       // health regen upgrade
    [Tooltip("Scales ammo/health/ball drop chances.")]
    public float pickupDropMultiplier = 1f;  // pickup drop rate upgrade
    [Tooltip("Scales visible bullet size.")]
    public float bulletSizeMultiplier = 1f;  // bullet size upgrade
    [Tooltip("Scales enemy hitbox size to make hits easier.")]
    public float enemyHitboxMultiplier = 1f; // hit detection radius upgrade

    [Header("Enemy Stats")]
    public float enemyMoveSpeed = 1.5f;
    public int enemiesPerRound = 10;
    public int currencyPerKill = 10;
    public int scorePerKill = 100;

    [Header("Ammo")]
    public int currentAmmo;
    public int reserveAmmo;

    [Header("Plinko")]
    public int plinkoBallsAvailable;

    [Header("Currency Drops")]
    [Tooltip("Base probability per kill that a currency pickup drops. Scales with round. 0.6 = 60% on round 1.")]
    public float baseCurrencyDropChance = 0.6f;

    [Header("Weapon Unlocks")]
    public int equippedWeaponIndex;
    public List<int> unlockedWeaponIndices = new List<int> { 0 };

    [Header("Snapshot (for summary screen)")]
    public float snapshotFireRate;
    public float snapshotMoveSpeed;
    public int   snapshotMaxHealth;
    public int   snapshotScorePerKill;
    public int   snapshotEquippedWeaponIndex;
    public int   snapshotUnlockedWeaponCount;
    public int   snapshotPlayerDamage;
    public float snapshotHealthRegenPerSecond;
    public float snapshotPickupDropMultiplier;
    public float snapshotBulletSizeMultiplier;
    public float snapshotEnemyHitboxMultiplier;

    [Header("Events")]
    public UnityEvent onCurrencyChanged;
    public UnityEvent onScoreChanged;
    public UnityEvent onHealthChanged;
    public UnityEvent onAmmoChanged;

    // -------------------------------------------------------------------------

    public void ResetRun()
    {
        currency                   = 0;
        score                      = 0;
        round                      = 1;
        plinkoBallsAvailable       = 0;

        // Player base stats
        playerFireRate             = 0.25f;
        playerMoveSpeed            = 5f;
        playerMaxHealth            = 3;
        // Assigned after playerMaxHealth so the reset run starts at full health of 3.
        playerHealth               = playerMaxHealth;

        // Combat upgrades
        playerDamage               = 1;
        healthRegenPerSecond        = 0f;
        pickupDropMultiplier        = 1f;
        bulletSizeMultiplier        = 1f;
        enemyHitboxMultiplier       = 1f;

        // Enemy stats
        enemyMoveSpeed             = 1.5f;
        enemiesPerRound            = 10;
        scorePerKill = 100;

        // Weapon unlocks — start with Pistol (index 0)
        equippedWeaponIndex        = 0;
        // A new list is assigned rather than the old one cleared, so code still holding the old
        // list keeps its old contents.
        unlockedWeaponIndices      = new List<int> { 0 };

        // Ammo (Reloader upgrade adds to these)
        currentAmmo                = 12;
        reserveAmmo                = 48;

        // The snapshot fields then match the fresh starting stats.
        TakeSnapshot();
    }

    /// <summary>Copies current player + enemy stats into snapshot fields for the summary screen.</summary>
    public void TakeSnapshot()
    {
        snapshotFireRate               = playerFireRate;
        snapshotMoveSpeed              = playerMoveSpeed;
        snapshotMaxHealth              = playerMaxHealth;
        snapshotScorePerKill           = scorePerKill;
        snapshotEquippedWeaponIndex    = equippedWeaponIndex;
        // A null unlock list counts as zero weapons instead of throwing.
        snapshotUnlockedWeaponCount    = unlockedWeaponIndices?.Count ?? 0;
        snapshotPlayerDamage           = playerDamage;
        snapshotHealthRegenPerSecond    = healthRegenPerSecond;
        snapshotPickupDropMultiplier    = pickupDropMultiplier;
        snapshotBulletSizeMultiplier    = bulletSizeMultiplier;
        snapshotEnemyHitboxMultiplier   = enemyHitboxMultiplier;
    }

    public void AddCurrency(int amount)
    {
        currency += amount;
        onCurrencyChanged?.Invoke();
    }

    public void AddPlinkoBalls(int amount)
    {
        // Zero or negative amounts change nothing and raise no event.
        if (amount <= 0) return;
        plinkoBallsAvailable += amount;
        onCurrencyChanged?.Invoke(); // reuse — UI refresh is fine here
    }

    public bool SpendCurrency(int amount)
    {
        // Fails without any change or event when funds fall short; spending exactly the balance is
        // allowed and leaves 0.
        if (currency < amount) return false;
        currency -= amount;
        onCurrencyChanged?.Invoke();
        return true;
    }

    public void AddScore(int amount)
    {
        score += amount;
        onScoreChanged?.Invoke();
    }

    public void TakeDamage(int amount)
    {
        // Clamped at 0, so damage beyond the remaining health never makes health negative.
        playerHealth = Mathf.Max(0, playerHealth - amount);
        onHealthChanged?.Invoke();
    }

    public void ConvertCurrencyToBalls()
    {
        // Integer division: 37 currency gives 3 balls and leaves 7, so only whole multiples of 10
        // convert.
        int balls = currency / 10;
        plinkoBallsAvailable += balls;
        currency -= balls * 10;
        onCurrencyChanged?.Invoke();
    }

    public void EnsureMinimumPlinkoBalls(int minimum)
    {
        // Raises the count to the minimum only when it is below it; a higher count is left alone.
        if (plinkoBallsAvailable >= minimum) return;
        plinkoBallsAvailable = minimum;
        onCurrencyChanged?.Invoke();
    }

    public bool ConsumeAmmo()
    {
        // An empty magazine returns false without raising onAmmoChanged.
        if (currentAmmo <= 0) return false;
        currentAmmo--;
        onAmmoChanged?.Invoke();
        return true;
    }

    /// <summary>Moves reserve ammo into the magazine up to magazineSize. Returns false if nothing to reload.</summary>
    public bool Reload(int magazineSize)
    {
        int needed   = magazineSize - currentAmmo;
        // Magazine 12 with 5 loaded and 4 in reserve: needed is 7 and canMove is 4, ending with 9
        // loaded and 0 in reserve. A full or overfull magazine, or an empty reserve, makes canMove
        // zero or less.
        int canMove  = Mathf.Min(needed, reserveAmmo);
        if (canMove <= 0) return false;
        currentAmmo += canMove;
        reserveAmmo -= canMove;
        onAmmoChanged?.Invoke();
        return true;
    }

    public float GetCurrencyDropChance()
    {
        // Adds 0.03 per round past the first and caps at 1: round 5 gives 0.72, and from round 15
        // on the chance is 1.
        return Mathf.Min(baseCurrencyDropChance + (round - 1) * 0.03f, 1f);
    }

    public void UnlockWeapon(int index)
    {
        // The Contains check keeps each index in the list once.
        if (!unlockedWeaponIndices.Contains(index))
            unlockedWeaponIndices.Add(index);
    }
}
