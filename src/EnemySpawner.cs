using UnityEngine;
using System.Collections;

/// <summary>
/// Runs one round from Start: pulls enemies from the "Enemy" pool, adds a boss on interval rounds,
/// and reports completion to GameManager once no enemy is active.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
    private const string EnemyPoolTag = "Enemy";

    private const float ModifierChancePerRound = 0.1f;
    private const float MaxModifierChance = 0.85f;

    [Header("Data")]
    [SerializeField] private RunData runData;

    [Header("Enemy Types")]
    [SerializeField] private EnemyData[] enemyTypes;

    [Header("Spawn Settings")]
    [SerializeField] private float spawnXRange = 14f;

    [Header("Player")]
    [SerializeField] private Transform playerTransform;

    [Header("Boss")]
    [SerializeField] private GameObject bossPrefab;
    [Tooltip("Round interval at which the boss spawns (e.g. every 5 rounds).")]
    [SerializeField] private int bossRoundInterval = 5;

    [Header("Drops")]
    [Tooltip("Prefab spawned when the ammo drop roll succeeds.")]
    [SerializeField] private GameObject ammoPickupPrefab;
    [Tooltip("Prefab spawned when the health drop roll succeeds.")]
    [SerializeField] private GameObject healthPickupPrefab;
    [Tooltip("Base chance per kill of dropping ammo (does not scale).")]
    [SerializeField] private float ammoDropChance = 0.08f;
    [Tooltip("Base chance per kill of dropping health (does not scale with round).")]
    [SerializeField] private float healthDropChance = 0.09f;

    private int enemiesDefeated;
    private int enemiesToSpawnThisRound;
    private int enemiesAlive;

    private bool roundActive;
    private Coroutine monitorRoutine;
    private bool roundCompletionTriggered;
    private bool earlyBallGuaranteedThisRound;
    private int ballsGrantedThisRound;

    /// <summary>Currently active boss instance for this round (null on normal rounds).</summary>
    private BossController activeBoss;
    private bool isBossRound;

    private void Start()
    {
        StartRound();
    }

    private void StartRound()
    {
        // Reset per-round tracking so kills count correctly for each round
        enemiesDefeated = 0;
        roundCompletionTriggered = false;
        earlyBallGuaranteedThisRound = false;
        ballsGrantedThisRound = 0;

        // Determine if this is a boss round
        int round = runData != null ? runData.round : 1;
        // A boss round needs a prefab, a positive interval and a round divisible by it; with
        // interval 5 that is rounds 5, 10, 15. The interval check keeps the modulo from dividing
        // by zero.
        isBossRound = bossPrefab != null && bossRoundInterval > 0 && round > 0 && (round % bossRoundInterval == 0);

        int count = runData != null ? runData.enemiesPerRound : 10;
        if (isBossRound)
        {
            // Reduce normal enemies on boss rounds so the boss is the focus
            count = Mathf.Max(3, count / 3);
        }

        enemiesAlive = 0;
        roundActive = true;

        // Spawn boss first so it's always present
        if (isBossRound)
        {
            SpawnBoss(round);
        }

        int plannedSpawns = 0;

        for (int i = 0; i < count; i++)
        {
            if (SpawnEnemy())
            {
                enemiesAlive++;
                plannedSpawns++;
            }
        }

        // Only successful spawns are counted; an empty pool or a failed placement lowers this
        // below the requested count.
        enemiesToSpawnThisRound = plannedSpawns;

        // If enemies failed to spawn, avoid stalling the round; a spawned boss still has to die.
        if (enemiesAlive <= 0 && activeBoss == null)
        {
            // Clearing roundActive makes OnEnemyDefeated ignore any later kills this round.
            roundActive = false;
            Debug.LogWarning("[EnemySpawner] No enemies were spawned for this round.");
            roundCompletionTriggered = true;
            GameManager.Instance?.OnRoundComplete();
            return;
        }

        // Stop any earlier monitor so two loops can never both report the round complete.
        if (monitorRoutine != null)
        {
            StopCoroutine(monitorRoutine);
        }
        monitorRoutine = StartCoroutine(MonitorEnemiesAndCompleteRound());
    }

    private IEnumerator MonitorEnemiesAndCompleteRound()
    {
        while (roundActive && !roundCompletionTriggered)
        {
            // Realtime waits keep polling every 0.25 s even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(0.25f);

            // Count actual active enemies in the scene — handles deaths, AI cleanup, etc.
            EnemyController[] remainingEnemies = FindObjectsByType<EnemyController>(FindObjectsSortMode.None);
            int actualAliveCount = 0;
            if (remainingEnemies != null)
            {
                foreach (EnemyController e in remainingEnemies)
                {
                    if (e != null && e.gameObject.activeInHierarchy)
                    {
                        actualAliveCount++;
                    }
                }
            }

            // Boss round: also wait for boss to be dead
            bool bossAlive = isBossRound && activeBoss != null && !activeBoss.IsDead();

            if (actualAliveCount <= 0 && !bossAlive)
            {
                // Both flags are set before notifying, so this loop and OnEnemyDefeated stop in
                // the same frame.
                roundCompletionTriggered = true;
                roundActive = false;
                GameManager.Instance?.OnRoundComplete();
                yield break;
            }
        }
    }

    /// <summary>
    /// Spawns the boss prefab at a random location within the playable area,
    /// scaled and configured for the current round.
    /// </summary>
    private void SpawnBoss(int round)
    {
        if (bossPrefab == null) return;

        Vector3 playerPos = playerTransform != null ? playerTransform.position : Vector3.zero;
        playerPos.y = 0f;

        // Find a spawn position that isn't too close to the player
        const float minDist = 8f;
        const float playBounds = 16f;
        Vector3 spawnPos = Vector3.zero;
        float radius = 15f;
        // Up to 20 points on a circle around the player, radius 15 shrinking by 1 to a floor of 8.
        // Clamping to ±16 can pull a point closer, which the distance check catches. If every try
        // fails, the last candidate is used anyway.
        for (int attempt = 0; attempt < 20; attempt++)
        {
            float angle = Random.Range(0f, 360f);
            spawnPos = playerPos + new Vector3(
                Mathf.Sin(angle * Mathf.Deg2Rad) * radius,
                0f,
                Mathf.Cos(angle * Mathf.Deg2Rad) * radius);
            spawnPos.x = Mathf.Clamp(spawnPos.x, -playBounds, playBounds);
            spawnPos.z = Mathf.Clamp(spawnPos.z, -playBounds, playBounds);

            if ((spawnPos - playerPos).magnitude >= minDist) break;
            radius = Mathf.Max(minDist, radius - 1f);
        }

        // Snap to ground at final position
        if (Terrain.activeTerrain != null)
            spawnPos.y = Terrain.activeTerrain.SampleHeight(spawnPos) + Terrain.activeTerrain.transform.position.y;
        else
            spawnPos.y = 0f;

        Debug.Log($"[EnemySpawner] Spawning boss at {spawnPos} for round {round}");
        GameObject bossObj = Instantiate(bossPrefab, spawnPos, Quaternion.identity);
        // Activated explicitly in case the prefab is stored inactive.
        bossObj.SetActive(true);

        activeBoss = bossObj.GetComponent<BossController>();
        if (activeBoss != null)
            activeBoss.Initialise(playerTransform, round);
    }

    /// <summary>Called by BossController when it dies so the round completion check can proceed.</summary>
    public void OnBossDefeated()
    {
        activeBoss = null;
    }

    private void OnDisable()
    {
        if (monitorRoutine != null)
        {
            StopCoroutine(monitorRoutine);
        }
        monitorRoutine = null;
    }

    // -------------------------------------------------------------------------
    // Internal helpers
    // -------------------------------------------------------------------------

    private bool SpawnEnemy()
    {
        ObjectPooler pool = ObjectPooler.GetPool(EnemyPoolTag);
        if (pool == null) return false;

        GameObject go = pool.GetPooledObject();
        // An empty pool returns false, so the caller does not count this enemy.
        if (go == null) return false;

        Vector3 playerPos = playerTransform != null ? playerTransform.position : Vector3.zero;

        const float minDistFromPlayer = 12f;
        const float spawnRadius = 26f;
        // Attempt to find a spawn position that is at least minDistFromPlayer away.
        float x = 0f, z = 0f;
        Vector3 spawnPos = Vector3.zero;
        float y = 0f;
        bool foundValidSpot = false;
        // Up to 30 random points in a 52 x 52 square centred on the world origin, not on the
        // player, each at least 12 units from the player on XZ.
        for (int attempt = 0; attempt < 30; attempt++)
        {
            x = Random.Range(-spawnRadius, spawnRadius);
            z = Random.Range(-spawnRadius, spawnRadius);
            spawnPos = new Vector3(x, 0f, z);
            if (Vector3.Distance(new Vector3(playerPos.x, 0f, playerPos.z), spawnPos) >= minDistFromPlayer)
            {
                // Query terrain height for accurate placement.
                if (Terrain.activeTerrain != null)
                    y = Terrain.activeTerrain.SampleHeight(spawnPos) + Terrain.activeTerrain.transform.position.y;
                else
                {
                    // Fallback: raycast down from high above to find the floor.
                    const float castHeight = 30f;
                    const float castDist = 60f;
                    // Casts from y 30 down 60 units, so it only finds ground between y 30 and y
                    // -30. Trigger colliders are ignored.
                    if (Physics.Raycast(spawnPos + Vector3.up * castHeight, Vector3.down, out RaycastHit hit, castDist, ~0, QueryTriggerInteraction.Ignore))
                        y = hit.point.y;
                    else
                        continue; // No ground found, try next spot
                }
                // Ensure the spot is not inside any solid collider.
                if (!Physics.CheckSphere(new Vector3(spawnPos.x, y + 1.0f, spawnPos.z), 0.8f, ~0, QueryTriggerInteraction.Ignore))
                {
                    foundValidSpot = true;
                    break;
                }
            }
        }

        if (!foundValidSpot)
        {
            // The unused object goes back to the pool so a failed placement does not hold it.
            pool.ReturnToPool(go);
            return false;
        }

        // The position is set before activation, so the enemy is never active at its previous
        // pooled position.
        go.transform.position = new Vector3(spawnPos.x, y, spawnPos.z);
        go.SetActive(true);

        EnemyData type = PickRandomType();
        EnemyController.Modifier modifier = RollModifiers();

        if (go.TryGetComponent(out EnemyController controller))
        {
            controller.Initialise(type, modifier, playerTransform);
        }
        return true;
    }

    private EnemyData PickRandomType()
    {
        // With no types configured, Initialise receives a null type.
        if (enemyTypes == null || enemyTypes.Length == 0) return null;
        return enemyTypes[Random.Range(0, enemyTypes.Length)];
    }


    private EnemyController.Modifier RollModifiers()
    {
        int round = runData != null ? runData.round : 1;
        if (round <= 1)
            return EnemyController.Modifier.None; // Round 1 enemies have no modifiers
        // The chance is rolled separately for each modifier; round 4 gives 0.4, and from round 9
        // the cap of 0.85 applies.
        float chance = Mathf.Min(round * ModifierChancePerRound, MaxModifierChance);
        EnemyController.Modifier mods = EnemyController.Modifier.None;
        if (Random.value < chance) mods |= EnemyController.Modifier.Speed;
        if (Random.value < chance) mods |= EnemyController.Modifier.Damage;
        if (Random.value < chance) mods |= EnemyController.Modifier.Health;
        return mods;
    }

    // -------------------------------------------------------------------------
    // Public callbacks
    // -------------------------------------------------------------------------

    /// <summary>
    /// Called by EnemyController on death to award score, potentially a plinko ball, and drop pickups.
    /// </summary>
    public void OnEnemyDefeated(RunData data, Vector3 killPosition)
    {
        // Kills after the round ends are ignored entirely, including the enemiesDefeated count.
        if (!roundActive)
            return;

        if (data != null)
        {
            data.AddScore(data.scorePerKill);
            Vector3 dropPos = killPosition + Vector3.up * 0.6f;

            // --- Currency (ball) drop ---------------------------------------------
            bool dropBall = false;
            // Only the first kill of a round forces a ball, and only if no ball has dropped yet.
            if (!earlyBallGuaranteedThisRound && enemiesDefeated < 3)
            {
                // First guaranteed ball of the round only.
                if (enemiesDefeated == 0) dropBall = true;
            }
            // 2 base balls per round + 1 every 2 rounds (capped at 5 total)
            const int MinBallsPerRound = 2;
            // Round 1 allows 2 balls, round 4 allows 4, round 6 and later allow 5.
            int maxBallsThisRound = MinBallsPerRound + Mathf.Min(data.round / 2, 3);
            if (ballsGrantedThisRound >= maxBallsThisRound) dropBall = false; // cap reached
            float dropChance = data.GetCurrencyDropChance() * 0.6f; // 60 % pickup rate
            // A multiplier of 0.01 or less is treated as 1. For example, a base chance of 0.5
            // becomes 0.5 × 0.6 × 2 = 0.6 with a multiplier of 2.
            float pickupMultiplier = data.pickupDropMultiplier > 0.01f ? data.pickupDropMultiplier : 1f;
            dropChance = Mathf.Clamp01(dropChance * pickupMultiplier);
            if (!dropBall && Random.value < dropChance && ballsGrantedThisRound < maxBallsThisRound)
                dropBall = true;

            if (dropBall)
            {
                data.AddPlinkoBalls(1);
                earlyBallGuaranteedThisRound = true;
                ballsGrantedThisRound++;
            }

            // --- Ammo pickup drop -------------------------------------------------
            float ammoChance = Mathf.Clamp01(ammoDropChance * (data.pickupDropMultiplier > 0.01f ? data.pickupDropMultiplier : 1f));
            if (Random.value < ammoChance && ammoPickupPrefab != null)
            {
                Vector3 ammoPos = dropPos + Random.insideUnitSphere * 0.3f;
                // Snap spawn point to ground so pickup doesn't float in mid-air
                if (Terrain.activeTerrain != null)
                    ammoPos.y = Terrain.activeTerrain.SampleHeight(ammoPos) + Terrain.activeTerrain.transform.position.y + 0.2f;
                Instantiate(ammoPickupPrefab, ammoPos, Quaternion.Euler(0, Random.Range(0, 360f), 0));
            }

            // --- Health pickup drop -----------------------------------------------
            float healthChance = Mathf.Clamp01(healthDropChance * (data.pickupDropMultiplier > 0.01f ? data.pickupDropMultiplier : 1f));
            // Health only drops while the player is below max health.
            if (data.playerHealth < data.playerMaxHealth && Random.value < healthChance && healthPickupPrefab != null)
            {
                Vector3 healthPos = dropPos + Random.insideUnitSphere * 0.3f;
                // Snap spawn point to ground so pickup doesn't float in mid-air
                if (Terrain.activeTerrain != null)
                    healthPos.y = Terrain.activeTerrain.SampleHeight(healthPos) + Terrain.activeTerrain.transform.position.y + 0.2f;
                Instantiate(healthPickupPrefab, healthPos, Quaternion.Euler(0, Random.Range(0, 360f), 0));
            }
        }

        // These counters update even when data is null.
        enemiesDefeated++;
        enemiesAlive = Mathf.Max(0, enemiesAlive - 1);
    }
}
