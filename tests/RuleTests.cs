using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RuleTests
{
    [Fact]
    public void RunDataEconomy()
    {
        RunData data = Play.Load("MainMenuScene");
        data.ResetRun();

        data.plinkoBallsAvailable = 5;
        // This only raises the count, never lowers it.
        data.EnsureMinimumPlinkoBalls(3);
        Assert.Equal(5, data.plinkoBallsAvailable);
        data.EnsureMinimumPlinkoBalls(8);
        Assert.Equal(8, data.plinkoBallsAvailable);

        data.currentAmmo = 4;
        data.reserveAmmo = 5;
        // The clip of 12 needs 8 rounds, but only 5 are in reserve, so all of them move: 4 + 5 = 9
        // and 0 left.
        Assert.True(data.Reload(12));
        Assert.Equal((9, 0), (data.currentAmmo, data.reserveAmmo));
        Assert.False(data.Reload(12));
        data.reserveAmmo = 10;
        // The clip already holds its size of 9, so nothing moves and false is returned.
        Assert.False(data.Reload(9));
        Assert.Equal((9, 10), (data.currentAmmo, data.reserveAmmo));

        // The default base of 0.6 grows with the round, up to certainty.
        data.round = 3;
        Assert.Equal(0.66f, data.GetCurrencyDropChance(), 4);
        data.round = 20;
        Assert.Equal(1f, data.GetCurrencyDropChance(), 4);

        // Damage beyond the remaining health stops at 0.
        data.TakeDamage(5);
        Assert.Equal(0, data.playerHealth);

        // A duplicate and the already held index 0 are ignored.
        data.UnlockWeapon(3);
        data.UnlockWeapon(3);
        data.UnlockWeapon(0);
        Assert.Equal(new[] { 0, 3 }, data.unlockedWeaponIndices);
    }

    [Fact]
    public void ModifierStats()
    {
        Play.Load("ShooterScene");
        Host.Step();
        EnemyController enemy = Play.FindAll<EnemyController>()[0];
        EnemyData brute = ScriptableObject.CreateInstance<EnemyData>();
        brute.baseHealth = 3;
        Transform player = GameObject.FindGameObjectWithTag("Player").transform;

        (float, int, int) Stats(EnemyController.Modifier mods)
        {
            // Initialise runs again on the same enemy for each modifier set; the results do not
            // build on each other, since Damage after Speed gives the plain speed 1.5.
            enemy.Initialise(brute, mods, player);
            return (Play.Field<float>(enemy, "effectiveSpeed"), Play.Field<int>(enemy, "currentHealth"), Play.Field<int>(enemy, "damageToPlayer"));
        }

        var speed = Stats(EnemyController.Modifier.Speed);
        Assert.Equal(1.5f * 1.6f, speed.Item1, 4);
        Assert.Equal((3, 1), (speed.Item2, speed.Item3));
        // Health takes 3 to 7 and Damage takes 1 to 3; with all three, speed gets a further ×1.3
        // and health and damage each gain one more.
        Assert.Equal((1.5f, 3, 3), Stats(EnemyController.Modifier.Damage));
        var healthDamage = Stats(EnemyController.Modifier.Health | EnemyController.Modifier.Damage);
        Assert.Equal((1.5f, 7, 3), healthDamage);
        var all = Stats(EnemyController.Modifier.Speed | EnemyController.Modifier.Health | EnemyController.Modifier.Damage);
        Assert.Equal(1.5f * 1.6f * 1.3f, all.Item1, 4);
        Assert.Equal((8, 4), (all.Item2, all.Item3));
    }

    [Fact]
    public void SpawnerCapsBallsPerRound()
    {
        RunData data = Round(1, 10);
        EnemySpawner spawner = Play.Find<EnemySpawner>();
        // Drops are made near certain below, so the per-round cap decides: 2 balls in round 1 and
        // 5 in round 8.
        Assert.Equal(2, Kills(spawner, data, 10));

        foreach (EnemyController e in Play.FindAll<EnemyController>())
        {
            ObjectPooler.GetPool("Enemy").ReturnToPool(e.gameObject);
        }
        Play.Seconds(0.5f);
        int score = data.score;
        // Once the round is cleared, further kills give neither balls nor score.
        Assert.Equal(0, Kills(spawner, data, 1));
        Assert.Equal(score, data.score);

        data = Round(8, 10);
        Assert.Equal(5, Kills(Play.Find<EnemySpawner>(), data, 10));
    }

    [Fact]
    public void SpawnerBossRounds()
    {
        // Round 10 puts one boss among the four spawns, leaving three plain enemies; round 4 has
        // no boss.
        Round(10, 4);
        Assert.Single(Play.FindAll<BossController>());
        Assert.Equal(3, Play.FindAll<EnemyController>().Length);

        Round(4, 4);
        Assert.Empty(Play.FindAll<BossController>());
        Assert.Equal(4, Play.FindAll<EnemyController>().Length);
    }

    [Fact]
    public void PoolExhaustionAndGrowth()
    {
        Play.Load("MainMenuScene");
        var holder = new GameObject("RulePool");
        // The holder stays inactive until the pool's fields are set, so the pool only fills when
        // it starts.
        holder.SetActive(false);
        ObjectPooler pool = holder.AddComponent<ObjectPooler>();
        pool.poolTag = "Rule";
        pool.objectToPool = Host.MakePrefab("Item");
        pool.amountToPool = 2;
        holder.SetActive(true);

        GameObject a = Take(pool);
        GameObject b = Take(pool);
        Assert.NotSame(a, b);
        // Without growth, an empty pool gives null.
        Assert.Null(pool.GetPooledObject());

        pool.ReturnToPool(a);
        Assert.Same(a, Take(pool));

        pool.allowGrowth = true;
        // With growth on, a new object is made under the pool's transform.
        GameObject c = Take(pool);
        Assert.NotNull(c);
        Assert.DoesNotContain(c, new[] { a, b });
        Assert.Same(pool.transform, c.transform.parent);
    }

    [Fact]
    public void PlinkoEndsAfterLastLanding()
    {
        RunData data = Play.Load("PlinkoScene");
        data.plinkoBallsAvailable = 2;
        Host.Step();
        PlinkoManager manager = Play.Find<PlinkoManager>();

        Play.Press("space");
        // The gap lets the first ball land while the second still falls; the third press, with no
        // balls left, does nothing.
        Play.Seconds(0.6f);
        Play.Press("space");
        Play.Press("space");
        Assert.Equal(0, data.plinkoBallsAvailable);
        Assert.DoesNotContain("PLINKO SUMMARY", Play.Texts());

        // The first ball lands while the second still falls: the 1.5 s count starts at the last landing.
        Assert.True(Play.Until(() => Play.Field<int>(manager, "ballsInFlight") == 0, 5f));
        Play.Seconds(1.4f);
        Assert.DoesNotContain("PLINKO SUMMARY", Play.Texts());
        Play.Seconds(0.2f);
        Assert.Contains("PLINKO SUMMARY", Play.Texts());
    }

    [Fact]
    public void PlinkoEndsAtOnceAndOnlyOnce()
    {
        RunData data = Play.Load("PlinkoScene");
        Host.Step();
        // With no balls, the summary comes at once on Start.
        Assert.Contains("PLINKO SUMMARY", Play.Texts());

        data.plinkoBallsAvailable = 2;
        Play.Field<GameObject>(Play.Find<SummaryScreen>(), "panel").SetActive(false);
        // A skip after the phase has ended neither reopens the summary nor lets a launch spend a
        // ball.
        Play.Find<PlinkoManager>().SkipPhase();
        Play.Find<PlinkoManager>().LaunchBall();
        Assert.DoesNotContain("PLINKO SUMMARY", Play.Texts());
        Assert.Equal(2, data.plinkoBallsAvailable);
    }

    /// <summary>ShooterScene reloaded at the given round, as GameManager loads the next one.</summary>
    private static RunData Round(int round, int enemies)
    {
        RunData data = Play.Load("ShooterScene");
        Host.Step();
        data.round = round;
        data.enemiesPerRound = enemies;
        // Loading again applies the round and enemy count, as the next-round load does; the two
        // steps let the spawner start.
        SceneManager.LoadScene("ShooterScene");
        Host.Step();
        Host.Step();
        return data;
    }

    private static int Kills(EnemySpawner spawner, RunData data, int kills)
    {
        // The multiplier makes drops near certain, so the return value is the number of balls
        // gained.
        data.pickupDropMultiplier = 1000f;
        int before = data.plinkoBallsAvailable;
        for (int i = 0; i < kills; i++)
        {
            spawner.OnEnemyDefeated(data, Vector3.zero);
        }
        return data.plinkoBallsAvailable - before;
    }

    private static GameObject Take(ObjectPooler pool)
    {
        GameObject obj = pool.GetPooledObject();
        // Activating the object marks it in use, so the next call hands out another one.
        obj?.SetActive(true);
        return obj;
    }
}
