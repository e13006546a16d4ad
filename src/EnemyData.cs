using UnityEngine;

/// <summary>
/// Asset that defines the behaviour, sprite, and rewards for one enemy type.
/// Create via: Assets > Create > Game > Enemy Data
/// Assign to EnemySpawner slots in the Inspector.
/// </summary>
[CreateAssetMenu(fileName = "EnemyData", menuName = "Game/Enemy Data")]
public class EnemyData : ScriptableObject
{
    /// <summary>
    /// This is a shared asset, so values changed at play time apply to every enemy that references
    /// it.
    /// </summary>
    [Header("Identity")]
    public string enemyName = "Walker";

    [Header("Visual")]
    [Tooltip("Root model prefab (e.g. Characters_Zombie_SuitMan_1). Parented to the pool object at runtime.")]
    public GameObject modelPrefab;

    [Header("Base Stats")]
    [Tooltip("Multiplier applied on top of RunData.enemyMoveSpeed.")]
    public float speedMultiplier = 1f;

    [Tooltip("Hit points this enemy type has.")]
    public int baseHealth = 1;

    [Tooltip("Damage dealt to the player when this enemy reaches the lower boundary.")]
    public int damageOnReach = 1;

    [Tooltip("Scale applied to the root GameObject when spawned.")]
    public float modelScale = 1f;

    [Header("Rewards")]
    public int currencyReward = 10;
    public int scoreReward    = 100;
}
