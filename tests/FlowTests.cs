/*
 * Drives whole-game scenarios through the Play and Host helpers by loading a scene, stepping
 * frames, pressing keys, clicking named buttons and reading the on-screen texts, then asserting on
 * the shared RunData and the active scene. ToPlinko and ClearRound carry a run from the shooter
 * into the plinko scene by returning every enemy to its pool. The tests that start there take one
 * more Host.Step before acting. Each fact checks one flow: menu, pause, plinko drops, summary,
 * shop, toast, music or the effects viewer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FlowTests
{
    /// <summary>
    /// Read fresh on each use, so an assertion sees a scene load that happened after the test
    /// began.
    /// </summary>
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Clears round 1 of ShooterScene with the given currency and arrives in PlinkoScene before its Start.</summary>
    private static RunData ToPlinko(int currency)
    {
        RunData data = Play.Load("ShooterScene");
        Host.Step();
        data.currency = currency;
        ClearRound();
        return data;
    }

    private static void ClearRound()
    {
        // The round counts as cleared once every enemy is back in the Enemy pool, and the assert
        // allows up to 10 seconds of play for the switch to PlinkoScene.
        ObjectPooler pool = ObjectPooler.GetPool("Enemy");
        foreach (EnemyController enemy in Play.FindAll<EnemyController>())
        {
            pool.ReturnToPool(enemy.gameObject);
        }
        Assert.True(Play.Until(() => Scene == "PlinkoScene", 10f));
    }

    /// <summary>
    /// Gives null when no source plays the clip, so tests can assert both that a sound is on and
    /// that it has stopped.
    /// </summary>
    private static AudioSource Playing(string clip) =>
        Play.FindAll<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip != null && s.clip.name == clip);

    [Fact]
    public void MainMenuShowsWalksZombieAndPlayStartsRun()
    {
        RunData data = Play.Load("MainMenuScene");
        // Set to 99 so that the later assert shows PLAY resets the score to 0.
        data.score = 99;
        Play.Seconds(1.5f);
        string texts = Play.Texts();
        Assert.Contains("\"ZOMBIE PLINKO\"", texts);
        Assert.Contains("[PlayButton] \"PLAY\"", texts);
        Assert.Contains("[QuitButton] \"QUIT\"", texts);
        Transform zombie = Play.FindAll<Animator>().Select(a => a.transform.root).Single(t => t.name == "MenuZombie");
        float x = zombie.position.x;
        Play.Seconds(2f);
        // Two seconds of walking must move the zombie 2 to 3 units, which is a speed of 1 to 1.5
        // units per second.
        Assert.InRange(Mathf.Abs(zombie.position.x - x), 2f, 3f);
        GameObject ambience = Play.Find<ProceduralForestAmbience>().gameObject;
        Assert.Contains(Play.FindAll<AudioSource>(), s => s.gameObject == ambience && s.isPlaying && s.loop);

        // Quit only asks the host to stop, so PLAY can still be clicked after it.
        Assert.True(Host.Click("QuitButton"));
        Assert.True(Host.QuitRequested);
        Play.Click("PlayButton");
        Host.Step();
        Assert.Equal("ShooterScene", Scene);
        Assert.Equal(0, data.score);
        Assert.Equal(1, data.round);
    }

    [Fact]
    public void PausePausesResumesRestartsAndQuits()
    {
        RunData data = Play.Load("ShooterScene");
        Play.Seconds(0.5f);
        Play.Press("escape");
        // Pausing stops time at timeScale 0, and the second escape brings it back to 1.
        Assert.Equal(0f, Time.timeScale);
        string texts = Play.Texts();
        Assert.Contains("[ResumeButton] \"RESUME\"", texts);
        Assert.Contains("[RestartButton] \"RESTART\"", texts);
        Assert.Contains("[QuitButton] \"QUIT\"", texts);
        Play.Press("escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("RESUME", Play.Texts());

        data.score = 99;
        PauseScreen old = Play.Find<PauseScreen>();
        Play.Press("escape");
        Play.Click("RestartButton");
        Host.Step();
        // Comparing with == null, not Assert.Null, uses Unity's destroyed-object equality and
        // shows RESTART reloaded the scene instead of only hiding the menu.
        Assert.True(old == null);
        Assert.Equal("ShooterScene", Scene);
        Assert.Equal(0, data.score);
        Assert.Equal(1f, Time.timeScale);

        Assert.NotNull(Play.Find<AudioManager>());
        Play.Press("escape");
        Play.Click("QuitButton");
        Assert.Equal("MainMenuScene", Scene);
        // Quitting to the menu removes both run-wide managers.
        Assert.True(GameManager.Instance == null);
        Assert.True(Play.Find<AudioManager>() == null);
    }

    [Fact]
    public void PlinkoDropsCountsMovesAndSkips()
    {
        // Currency turns into balls at 10 each: 30 gives the 3 shown here, and 150 gives the 15
        // the shop test starts with.
        ToPlinko(30);
        Host.Step();
        Assert.Contains("\"Balls: 3\"", Play.Texts());
        PlinkoManager manager = Play.Find<PlinkoManager>();
        Play.Press("space");
        GameObject ball = Play.Find<PlinkoBallCollisionSound>().gameObject;
        Assert.Contains("\"Balls: 2\"", Play.Texts());
        // The counter is 1 while the ball falls and goes back to 0 once the ball deactivates,
        // within 3 seconds.
        Assert.Equal(1, Play.Field<int>(manager, "ballsInFlight"));
        Assert.True(Play.Until(() => !ball.activeSelf, 3f));
        Assert.Equal(0, Play.Field<int>(manager, "ballsInFlight"));

        Transform launch = Play.Field<Transform>(manager, "launchPoint");
        Play.Hold("d", 0.1f);
        // A 0.1 s hold moves the launch point right into 0.5 to 2, and a further second leaves it
        // at 2.5, where it stops.
        Assert.InRange(launch.position.x, 0.5f, 2f);
        Play.Hold("d", 1f);
        Assert.Equal(2.5f, launch.position.x);

        Assert.DoesNotContain("PLINKO SUMMARY", Play.Texts());
        Play.Press("s");
        Assert.Contains("PLINKO SUMMARY", Play.Texts());
    }

    [Fact]
    public void PlinkoSummaryAfterLastBallAndContinueHardens()
    {
        RunData data = ToPlinko(90);
        Host.Step();
        Play.Press("e");
        // 90 currency gives 9 balls and the AK costs 8, so one ball is left and a single drop
        // empties the stock before the summary shows.
        Play.Click("BuyAK");
        Play.Press("e");
        Play.Press("space");
        Assert.Equal(0, data.plinkoBallsAvailable);
        Assert.True(Play.Until(() => Play.Texts().Contains("PLINKO SUMMARY"), 5f));
        Assert.Contains("Weapon: 0 -> 3", Play.Texts());

        Play.Click("ContinueButton");
        Assert.Equal("ShooterScene", Scene);
        // Continuing into round 2 raises enemy speed to 2 and the count to 13.
        Assert.Equal(2f, data.enemyMoveSpeed);
        Assert.Equal(13, data.enemiesPerRound);
    }

    [Fact]
    public void ShopSpendsBallsAndRefuses()
    {
        RunData data = ToPlinko(150);
        Host.Step();
        Play.Press("e");
        Assert.Contains("BLACK MARKET", Play.Texts());
        // Health is refused while the player is at full health, and the ball count stays at 15.
        Assert.False(Host.Click("BuyHealth"));
        Assert.Equal(15, data.plinkoBallsAvailable);
        // Prices traced from the counts are knife 5 (15 to 10), AK 8 (10 to 2), ammo 1 and health
        // 1, and a second knife is refused after the first.
        Play.Click("BuyKnife");
        Assert.Equal(10, data.plinkoBallsAvailable);
        Assert.False(Host.Click("BuyKnife"));
        Play.Click("BuyAK");
        Assert.Equal(2, data.plinkoBallsAvailable);
        Assert.Equal(new[] { 0, 4, 3 }, data.unlockedWeaponIndices);

        // Lowered so that the health purchase below is accepted.
        data.playerHealth = 2;
        Play.Click("BuyAmmo");
        Assert.Equal(1, data.plinkoBallsAvailable);
        Assert.Equal(68, data.reserveAmmo);
        Play.Click("BuyHealth");
        Assert.Equal(0, data.plinkoBallsAvailable);
        Assert.Equal(3, data.playerHealth);
        // With 0 balls the ammo button is not interactable, so the click is refused and reserve
        // ammo stays at 68.
        Assert.Contains("[BuyAmmo, not interactable]", Play.Texts());
        Assert.False(Host.Click("BuyAmmo"));
        Assert.Equal(68, data.reserveAmmo);
    }

    [Fact]
    public void ShopToastShowsAndGoes()
    {
        ToPlinko(10);
        Host.Step();
        Play.Press("e");
        Play.Click("BuyAmmo");
        Assert.Contains("\"+20 Ammo\"", Play.Texts());
        // The toast is still up at 1.7 s and gone by 1.85 s, and its object is destroyed rather
        // than hidden.
        Play.Seconds(1.7f);
        Assert.Contains("\"+20 Ammo\"", Play.Texts());
        Play.Seconds(0.15f);
        Assert.DoesNotContain("\"+20 Ammo\"", Play.Texts());
        Assert.True(Play.Find<UpgradeToast>() == null);
    }

    [Fact]
    public void MusicPerSceneAndGunshot()
    {
        Play.Load("ShooterScene");
        Host.Step();
        Assert.True(Playing("music_shooter").loop);
        // Holding the mouse button across two frames must fire at least one gunshot.
        Host.SetMouseButton(true);
        Host.Step();
        Host.Step();
        Host.SetMouseButton(false);
        Assert.NotNull(Playing("sfx_gunshot"));

        ClearRound();
        // Half a second lets the plinko track start and the shooter track stop.
        Play.Seconds(0.5f);
        Assert.True(Playing("music_plinko").loop);
        Assert.Null(Playing("music_shooter"));
    }

    [Fact]
    public void EffectsViewerStepsAndWraps()
    {
        Play.Load("EffectsViewer");
        Host.Step();
        Assert.Contains("\"1:Effect01\"", Play.Texts());
        (string key, string label)[] steps = { ("z", "52:Effect52"), ("x", "1:Effect01"), ("x", "2:Effect02") };
        foreach (var (key, label) in steps)
        {
            Play.Press(key);
            Assert.Contains($"\"{label}\"", Play.Texts());
            Assert.Single(Play.FindAll<csDestroyEffect>());
        }
    }
}
