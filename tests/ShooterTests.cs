using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Play-mode tests that drive ShooterScene with Host's simulated keys, mouse and frame steps. Every
/// test starts from a fresh load through LoadShooter.
/// </summary>
public class ShooterTests
{
    private static RunData LoadShooter()
    {
        RunData run = Play.Load("ShooterScene");
        // One frame is stepped so the round's enemies exist before a test counts them.
        Host.Step();
        return run;
    }

    /// <summary>Loads ShooterScene again at the given round, as Plinko's Continue does.</summary>
    private static void Reload(RunData run, int round)
    {
        run.round = round;
        SceneManager.LoadScene("ShooterScene");
        // SceneManager.LoadScene only swaps the scene at the end of the frame. The second step
        // lets the new scene's objects run before the test reads them.
        Host.Step();
        Host.Step();
    }

    /// <summary>Returns every enemy but one 1-health zombie to the pool and places that one.</summary>
    private static EnemyController Isolate(Vector3 position)
    {
        EnemyController[] enemies = Play.FindAll<EnemyController>();
        // First throws if no enemy has exactly 1 health.
        EnemyController kept = enemies.First(e => Play.Field<int>(e, "currentHealth") == 1);
        foreach (EnemyController e in enemies)
            if (e != kept) ObjectPooler.GetPool("Enemy").ReturnToPool(e.gameObject);
        kept.transform.position = position;
        return kept;
    }

    /// <summary>Holds the left button until done (at most half a second).</summary>
    private static void Fire(Func<bool> done)
    {
        Host.SetMouseButton(true);
        Play.Until(done, 0.5f);
        Host.SetMouseButton(false);
        // Stepping once after release makes the button-up take effect before the next input.
        Host.Step();
    }

    private static bool InScene(string name) => SceneManager.GetActiveScene().name == name;

    private static Vector3[] Props(string name) => Play.FindAll<Transform>()
        .Where(t => t.parent == null && t.name == name + "(Clone)")
        .Select(t => t.position).OrderBy(p => p.x).ThenBy(p => p.z).ToArray();

    [Fact]
    public void RoundSpawnsThenCompletesIntoPlinko()
    {
        RunData run = LoadShooter();
        EnemyController[] enemies = Play.FindAll<EnemyController>();
        Assert.Equal(run.enemiesPerRound, enemies.Length);

        run.currency = 25;
        foreach (EnemyController e in enemies) ObjectPooler.GetPool("Enemy").ReturnToPool(e.gameObject);

        Assert.True(Play.Until(() => Play.Texts().Contains("ROUND 1 COMPLETE"), 1f));
        Assert.Equal(2, run.plinkoBallsAvailable);
        // Currency was set to 25, so ending at 5 shows the round completion taking 20.
        Assert.Equal(5, run.currency);
        Assert.Equal(2, run.round);
        // The switch to Plinko must come after 4.3 s and no later than 4.9 s.
        Assert.False(Play.Until(() => InScene("PlinkoScene"), 4.3f));
        Assert.True(Play.Until(() => InScene("PlinkoScene"), 0.6f));
    }

    [Fact]
    public void PlayerWalksSprintsAndShowsStamina()
    {
        LoadShooter();
        Isolate(new Vector3(0f, 0f, -90f));
        PlayerController player = Play.Find<PlayerController>();
        CanvasGroup bar = Play.FindAll<CanvasGroup>().Single(g => g.name == "StaminaBar");
        Assert.Equal(0f, bar.alpha);

        float y = player.transform.position.y;
        Play.Press("space");
        Assert.True(Play.Until(() => player.transform.position.y > y + 0.5f, 0.3f));
        Assert.True(Play.Until(() => Mathf.Abs(player.transform.position.y - y) < 0.01f, 1f));

        float z = player.transform.position.z;
        Play.Hold("w", 1f);
        Assert.True(player.transform.position.z - z > 2f);

        Host.SetKey("leftShift", true);
        Play.Hold("w", 1f);
        Host.SetKey("leftShift", false);
        Assert.True(Play.Field<float>(player, "stamina") < 0.9f);
        Assert.True(bar.alpha > 0f);

        float Moved(float seconds)
        {
            Vector3 from = player.transform.position;
            Play.Seconds(seconds);
            return Vector3.Distance(from, player.transform.position);
        }

        // Ctrl while walking slides further than the walk in the same time.
        Host.SetKey("w", true);
        // Walking for 0.7 s first means the walk sample is taken at steady speed.
        Play.Seconds(0.7f);
        float walk = Moved(0.3f);
        Host.SetKey("leftCtrl", true);
        float slide = Moved(0.3f);
        Host.SetKey("leftCtrl", false);
        Host.SetKey("w", false);
        Assert.True(slide > walk * 1.3f);

        // A double tap of A dodges sideways.
        Play.Seconds(1f);
        float x = player.transform.position.x;
        Play.Press("a");
        Play.Press("a");
        Play.Seconds(0.3f);
        // The dodge must cover more than two 0.3 s walks in the same 0.3 s.
        Assert.True(x - player.transform.position.x > walk * 2f);

        // A shake leaves the camera centred once it is over.
        PlayerController.ShakeCamera(0.5f, 0.5f);
        Play.Seconds(0.6f);
        Assert.Equal(0f, Camera.main.transform.localPosition.x, 4);
    }

    [Fact]
    public void ShotKillsEnemyInFront()
    {
        RunData run = LoadShooter();
        EnemyController enemy = Isolate(new Vector3(0f, 0f, 6f));

        Fire(() => run.currentAmmo < 12);

        Assert.Equal(11, run.currentAmmo);
        // A body hit on the 1-health zombie scores 100.
        Assert.True(Play.Until(() => run.score == 100, 0.5f));
        Assert.DoesNotContain("HEADSHOT!", Play.Texts());
        // Deactivation may lag the kill by up to 3.5 s.
        Assert.True(Play.Until(() => !enemy.gameObject.activeSelf, 3.5f));

        // The Fire action from another binding, such as a gamepad trigger, shoots too.
        PlayerController player = Play.Find<PlayerController>();
        player.OnFire(Pressed(1f));
        Assert.True(Play.Until(() => run.currentAmmo == 10, 0.5f));
        // Releasing with 0 keeps Fire from staying held into later input.
        player.OnFire(Pressed(0f));
    }

    /// <summary>An action's value as the Input System hands it to a Send Messages receiver.</summary>
    private static InputValue Pressed(float value) => (InputValue)Activator.CreateInstance(typeof(InputValue),
        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { value }, null);

    [Fact]
    public void WeaponAmmoReloadSwitchAndSpread()
    {
        RunData run = LoadShooter();
        Isolate(new Vector3(0f, 0f, -60f));

        // With only the pistol unlocked, 2 does nothing. After unlocking weapon 3, 2 selects index
        // 3.
        Play.Press("2");
        Assert.Equal(0, run.equippedWeaponIndex);
        run.UnlockWeapon(3);
        Play.Press("2");
        Assert.Equal(3, run.equippedWeaponIndex);
        Play.Press("1");
        Assert.Equal(0, run.equippedWeaponIndex);

        run.currentAmmo = 0;
        // Firing an empty magazine spawns no projectile.
        Fire(() => false);
        Assert.Empty(Play.FindAll<DetectCollisions>());
        Assert.Equal(0, run.currentAmmo);
        Assert.True(Play.Until(() => run.currentAmmo == 12, 1.5f));
        // The automatic reload fills 12 from reserve, leaving 36. So the reserve held 48.
        Assert.Equal(36, run.reserveAmmo);

        run.currentAmmo = 5;
        Play.Press("r");
        Assert.True(Play.Until(() => run.currentAmmo == 12, 2f));
        // Topping up from 5 takes 7 rounds: 36 - 7 = 29.
        Assert.Equal(29, run.reserveAmmo);

        WeaponData pistol = Play.Field<WeaponData[]>(Play.Find<WeaponController>(), "weapons")[0];
        pistol.projectilesPerShot = 3;
        pistol.spreadAngle = 10f;
        Fire(() => run.currentAmmo < 12);
        // One pull with three projectiles per shot costs 3 rounds: 12 to 9.
        Assert.Equal(9, run.currentAmmo);
        Assert.Equal(3, Play.FindAll<DetectCollisions>().Length);
    }

    [Fact]
    public void HeadshotAndKnifeHit()
    {
        RunData run = LoadShooter();
        run.playerDamage = 3;
        EnemyController enemy = Isolate(new Vector3(0f, 0f, 4f));
        Play.SetField(enemy, "currentHealth", 10);

        // Look up about 4.3 degrees, over the body box and onto the head.
        Host.SetMouseDelta(0f, 28.6f);
        Host.Step();
        Fire(() => run.currentAmmo < 12);
        // With playerDamage 3, the headshot takes 5 of the 10 health.
        Assert.Equal(5, Play.Field<int>(enemy, "currentHealth"));
        Assert.Contains("HEADSHOT!", Play.Texts());

        // Look 10 degrees down, at the body of the enemy next to the player.
        Host.SetMouseDelta(0f, -95.3f);
        Host.Step();
        // With no rounds anywhere and weapon 4 unlocked, firing lands the melee hit. It takes 3
        // health, 5 to 2, and leaves the ammo at 0.
        run.currentAmmo = 0;
        run.reserveAmmo = 0;
        run.UnlockWeapon(4);
        enemy.transform.position = new Vector3(0f, 0f, 2.2f);
        Fire(() => Play.Field<int>(enemy, "currentHealth") < 5);
        Assert.Equal(2, Play.Field<int>(enemy, "currentHealth"));
        Assert.Equal(4, run.equippedWeaponIndex);
        Assert.Equal(0, run.currentAmmo);
    }

    [Fact]
    public void ContactDamageThenGameOverAndRestart()
    {
        RunData run = LoadShooter();
        EnemyController[] enemies = Play.FindAll<EnemyController>();
        enemies[0].transform.position = new Vector3(0f, 0f, 2f);
        // Contact costs the player one heart (3 to 2) and takes the zombie out within 1 s.
        Assert.True(Play.Until(() => !enemies[0].gameObject.activeSelf, 1f));
        Assert.Equal(2, run.playerHealth);

        // The last heart goes to the round's last zombie: the run ends there, with no round completion.
        run.playerHealth = 1;
        run.score = 300;
        // Skip(2) keeps only enemies[0], already gone, and enemies[1], so enemies[1] is the
        // round's last zombie.
        foreach (EnemyController e in enemies.Skip(2)) ObjectPooler.GetPool("Enemy").ReturnToPool(e.gameObject);
        enemies[1].transform.position = new Vector3(0f, 0f, 2f);
        Assert.True(Play.Until(() => GameOverScreen.Instance.IsShowing, 1f));
        Assert.Contains("Score 300", Play.Texts());
        // Even 6 s later the scene stays put and no completion text appears.
        Play.Seconds(6f);
        Assert.True(InScene("ShooterScene"));
        Assert.DoesNotContain("ROUND 1 COMPLETE", Play.Texts());

        Play.Press("escape");
        Assert.Equal(0f, Time.timeScale);
        // Escape during game over does not show the pause menu.
        Assert.DoesNotContain("RESUME", Play.Texts());

        Play.Click("GameOverRestartButton");
        Host.Step();
        Assert.True(InScene("ShooterScene"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, run.round);
        Assert.Equal(3, run.playerHealth);
        Assert.Equal(0, run.score);
        Assert.False(GameOverScreen.Instance.IsShowing);
        Assert.Equal(run.enemiesPerRound, Play.FindAll<EnemyController>().Length);
    }

    [Fact]
    public void PickupsAddCurrencyHealAndDespawn()
    {
        RunData run = LoadShooter();
        Isolate(new Vector3(0f, 0f, -90f));
        CurrencyPickup coin = Play.Find<CurrencyPickup>();
        // The spare coin is placed away from the walk path, so it stays until its despawn timer
        // runs out.
        GameObject spare = Object.Instantiate(coin.gameObject, new Vector3(20f, 0.5f, -10f), Quaternion.identity);

        Play.Hold("w", 1f);
        Assert.Equal(10, run.currency);
        Assert.True(coin == null);

        GameObject heart = Play.Field<GameObject>(Play.Find<EnemySpawner>(), "healthPickupPrefab");
        Vector3 p = Play.Find<PlayerController>().transform.position;
        var at = new Vector3(p.x, 0.2f, p.z);
        GameObject kept = Object.Instantiate(heart, at, Quaternion.identity);
        Play.Seconds(0.2f);
        // At full health the heart is not consumed and health stays capped at 3.
        Assert.True(kept != null);
        Assert.Equal(3, run.playerHealth);

        run.playerHealth = 2;
        GameObject used = Object.Instantiate(heart, at, Quaternion.identity);
        Play.Seconds(0.2f);
        Assert.True(used == null);
        Assert.Equal(3, run.playerHealth);

        Play.Seconds(13f);
        Assert.True(spare != null && kept != null);
        // Uncollected pickups despawn after 13 s but within 15.5 s.
        Play.Seconds(2.5f);
        Assert.True(spare == null && kept == null);
    }

    [Fact]
    public void BossRoundRewardsAndCompletes()
    {
        RunData run = LoadShooter();
        Reload(run, 5);
        BossController boss = Play.Find<BossController>();
        Assert.NotNull(boss);
        Assert.Contains("BOSS  100 / 100", Play.Texts());

        EnemyController[] enemies = Play.FindAll<EnemyController>();
        // Round 5 spawns the boss plus 3 zombies.
        Assert.Equal(3, enemies.Length);
        foreach (EnemyController e in enemies) ObjectPooler.GetPool("Enemy").ReturnToPool(e.gameObject);
        Play.Seconds(0.5f);
        // Clearing the zombies alone does not complete a boss round.
        Assert.DoesNotContain("ROUND 5 COMPLETE", Play.Texts());

        // Left to come close, the boss smashes the player once its first cooldown is over.
        boss.transform.position = new Vector3(0f, 0f, 5f);
        Assert.True(Play.Until(() => run.playerHealth == 2, 3f));

        // Shot dead as its next smash begins, it neither lands the smash nor hops out of its sink.
        run.playerDamage = 100;
        // Waiting for the current attack to end, then for the next to begin, times the kill to the
        // start of a smash.
        Assert.True(Play.Until(() => !Play.Field<bool>(boss, "isAttacking"), 2f));
        Assert.True(Play.Until(() => Play.Field<bool>(boss, "isAttacking"), 4f));
        Fire(() => boss.IsDead());
        // The boss kill gives 3 Plinko balls and 500 score.
        Assert.Equal(3, run.plinkoBallsAvailable);
        Assert.Equal(500, run.score);
        Play.Seconds(1f);
        Assert.Equal(2, run.playerHealth);
        Assert.True(boss.transform.position.y < -1f);
        Assert.True(Play.Until(() => Play.Texts().Contains("ROUND 5 COMPLETE"), 1f));
    }

    [Fact]
    public void MapPropsRingAndSeedByRound()
    {
        RunData run = LoadShooter();
        Vector3[] rocks = Props("Rock");
        Vector3[] trees = Props("Tree");
        // The scene spawns 8 rocks inside the playable area and 24 trees outside it.
        Assert.Equal(8, rocks.Length);
        Assert.Equal(24, trees.Length);
        // Playable area after MapGenerator's minimum: |x| <= 36, |z| <= 18.
        Assert.All(rocks, r => Assert.True(Mathf.Abs(r.x) < 36f && Mathf.Abs(r.z) < 18f));
        Assert.All(trees, t => Assert.True(Mathf.Abs(t.x) > 36f || Mathf.Abs(t.z) > 18f));
        // The rock group leaves addColliders off, so no box is added over the stone's own collider.
        Assert.All(Play.FindAll<Transform>().Where(t => t.name == "Rock(Clone)"), t => Assert.True(t.GetComponent<BoxCollider>() == null));

        Reload(run, 1);
        // The same round gives the same layout. A different round gives a different one.
        Assert.Equal(rocks, Props("Rock"));
        Assert.Equal(trees, Props("Tree"));

        Reload(run, 2);
        Assert.NotEqual(rocks, Props("Rock"));
    }
}
