/*
 * Drives a single boss enemy that is built entirely at runtime. Initialise scales its health and
 * damage by round, replaces its colliders with one trigger capsule, assembles a body from cubes
 * and spheres, spawns a health bar and drops the boss onto the terrain. Update then waits for
 * unpaused time plus a short grace, turns toward the player, and either starts one attack
 * coroutine chosen by horizontal distance or stomps closer. The isAttacking flag, shared by Update
 * and the three attack coroutines, lets only one attack run at a time and stops movement while it
 * plays. TakeHit receives incoming damage and, on the killing hit, starts DeathRoutine, which pays
 * rewards, sinks the body and notifies the spawner.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Boss that chases the player and attacks by distance with a ground spike,
/// a close-range smash or a slam.
/// Drops pickups and extra Plinko balls on death.
/// </summary>
public class BossController : MonoBehaviour
{
    /// <summary>
    /// Can be set in the Inspector; if it is left empty, Initialise fetches it from GameManager.
    /// While it stays null, the smash and slam deal no damage and death grants no balls or score.
    /// </summary>
    [Header("Data")]
    [SerializeField] private RunData runData;

    /// <summary>
    /// These are base values; Initialise derives the live health and damage from baseHealth and
    /// baseDamage. The three ranges are horizontal distances tested from smallest to largest, so
    /// every attack can be reached only while smashRange &lt; slamRange &lt; attackRange.
    /// </summary>
    [Header("Stats")]
    [SerializeField] private int baseHealth = 60;
    [SerializeField] private float moveSpeed = 4f;
    [SerializeField] private float attackRange = 14f;
    [SerializeField] private float smashRange = 4f;
    [SerializeField] private float slamRange = 7f;
    /// <summary>
    /// Seconds counted from the start of the previous attack, not its end. A slam lasting about 1.7
    /// s therefore leaves roughly 1.3 s before the next attack can begin.
    /// </summary>
    [SerializeField] private float attackCooldown = 3f;
    [SerializeField] private int baseDamage = 1;

    /// <summary>
    /// Optional; when it is empty, GroundSpikeAttack builds a bare object that carries only a
    /// BossSpike component.
    /// </summary>
    [Header("Attack Prefabs")]
    [SerializeField] private GameObject spikePrefab;

    /// <summary>
    /// Both are optional; on death each is dropped one unit to either side of the boss.
    /// </summary>
    [Header("Rewards")]
    [SerializeField] private GameObject ammoPickupPrefab;
    [SerializeField] private GameObject healthPickupPrefab;

    private Transform playerTransform;
    private int currentHealth;
    private int maxHealth;
    private int attackDamage;
    /// <summary>
    /// Time.time at the start of the last attack. Activation also sets it, so the first attack
    /// waits a full cooldown.
    /// </summary>
    private float lastAttackTime;
    private bool isDead;
    private bool isAttacking;
    /// <summary>
    /// hasActivated and activationGrace hold the start-up delay: the boss stays still until time is
    /// unpaused, then for 1.5 more seconds of scaled time.
    /// </summary>
    private bool hasActivated;
    private float activationGrace;
    private BossHealthBar healthBarUI;
    private CapsuleCollider hitbox;
    
    // ── Visual body
    private GameObject bodyVisual;
    /// <summary>
    /// Every body cube shares this material through sharedMaterial, so one emission change in
    /// FlashRoutine lights the whole body at once. The eyes have their own material and keep
    /// glowing.
    /// </summary>
    private Material bodyMaterial;
    private Light glowLight;

    // ── Sub-part transforms for animation
    private Transform legL, legR;
    private Transform armL, armR;
    private Vector3 legLRestPos, legRRestPos;
    private Vector3 armLRestPos, armRRestPos;
    /// <summary>
    /// Phase in radians for the walk sine; it advances only on frames where the boss moves.
    /// </summary>
    private float walkCycle;

    /// <summary>
    /// Handle to the running flash, so that a new flash can stop the old one first.
    /// </summary>
    private Coroutine flashRoutine;

    // ═══════════════════════════════════════════════════════════════════
    // PUBLIC
    // ═══════════════════════════════════════════════════════════════════

    public void Initialise(Transform player, int round)
    {
        // Must be called before the boss acts, because Update returns while playerTransform is
        // null. It resets every state flag, so it can be called again on the same object.
        playerTransform = player;

        // Scale with round
        maxHealth = baseHealth + (round / 5) * 40;
        currentHealth = maxHealth;
        // Integer division makes both stats rise in steps. For round 12, health is 60 + (12 / 5) *
        // 40 = 140 and damage is 1 + 12 / 10 = 2. Rounds 0 to 4 keep 60 health, and rounds 0 to 9
        // keep 1 damage.
        attackDamage = baseDamage + round / 10;

        // Clearing these flags also makes the boss wait again for unpaused time and the grace
        // period before it moves.
        isDead = false;
        isAttacking = false;
        hasActivated = false;
        activationGrace = 0f;
        walkCycle = 0f;

        if (runData == null && GameManager.Instance != null)
            runData = GameManager.Instance.GetRunData();

        // SetupCollider strips colliders from every child before BuildVisual adds its parts, and
        // those parts drop their own colliders, so the capsule stays the boss's only collider.
        SetupCollider();
        BuildVisual();
        BuildHealthBar();
        SnapToTerrain();

        Debug.Log($"[Boss] Initialised at {transform.position}, HP={maxHealth}, round={round}");
        AudioManager.PlayAt(AudioManager.SFX.BossRoar, transform.position, 1.2f);
    }

    /// <summary>
    /// Returns 0 rather than dividing by zero before Initialise has set maxHealth. After a killing
    /// hit, currentHealth can be negative, so the fraction can fall below 0.
    /// </summary>
    public float GetHealthPercent() => maxHealth > 0 ? (float)currentHealth / maxHealth : 0f;
    public int GetCurrentHealth() => currentHealth;
    public int GetMaxHealth() => maxHealth;
    public bool IsDead() => isDead;

    // ═══════════════════════════════════════════════════════════════════
    // SETUP
    // ═══════════════════════════════════════════════════════════════════

    private void SetupCollider()
    {
        // DestroyImmediate removes the components at once, so by the end of this call the capsule
        // added below is the only collider on the boss and its children. With no Rigidbody left
        // here, trigger events with the capsule need a Rigidbody on the other object.
        foreach (var rb in GetComponentsInChildren<Rigidbody>())
            DestroyImmediate(rb);
        foreach (var col in GetComponentsInChildren<Collider>())
            DestroyImmediate(col);

        // Radius 1.5, height 6, centred 3 up: the capsule spans local y 0 to 6, roughly the body's
        // full height, which tops out at 5.6 with the head.
        hitbox = gameObject.AddComponent<CapsuleCollider>();
        hitbox.isTrigger = true;
        hitbox.radius = 1.5f;
        hitbox.height = 6f;
        hitbox.center = new Vector3(0f, 3f, 0f);
    }

    /// <summary>
    /// Does nothing when there is no active terrain. SampleHeight gives a height relative to the
    /// terrain's origin, so the terrain's world y is added. For example, a terrain placed at y = -5
    /// with a sample of 12 puts the boss at 7.
    /// </summary>
    private void SnapToTerrain()
    {
        if (Terrain.activeTerrain != null)
        {
            Vector3 pos = transform.position;
            float terrainY = Terrain.activeTerrain.SampleHeight(pos) +
                             Terrain.activeTerrain.transform.position.y;
            pos.y = terrainY;
            transform.position = pos;
        }
    }

    /// <summary>
    /// Builds the body from cubes and two spheres under one Visual_Root, records the limb
    /// transforms and rest positions for animation, and adds a point light. Children are walked
    /// from last to first because DestroyImmediate removes them at once, which would shift the
    /// indices of a forward loop.
    /// </summary>
    private void BuildVisual()
    {
        // Clean up any previously built visuals (handles repeated Initialise calls)
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            // Only names this method creates are removed, so children placed on the prefab under
            // other names survive a rebuild. The eyes go with Visual_Root, their parent.
            if (child.name.StartsWith("Visual_") || child.name.StartsWith("Eye_") || child.name == "BossGlow")
                DestroyImmediate(child.gameObject);
        }

        // ── Main body visual
        bodyVisual = new GameObject("Visual_Root");
        bodyVisual.transform.SetParent(transform, false);
        bodyVisual.transform.localPosition = Vector3.zero;

        // Boss material — dark crimson
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        mat.color = new Color(0.15f, 0.05f, 0.08f); // near-black crimson
        mat.SetFloat("_Metallic", 0.2f);
        mat.SetFloat("_Smoothness", 0.3f);
        bodyMaterial = mat;

        // Torso — large hunched body
        MakePart("Visual_Torso", bodyVisual.transform, new Vector3(0f, 3f, 0f),
            new Vector3(2.6f, 3.2f, 1.8f), mat);

        // Head — big imposing skull
        MakePart("Visual_Head", bodyVisual.transform, new Vector3(0f, 5f, 0f),
            new Vector3(1.4f, 1.2f, 1.4f), mat);

        // Glowing eyes
        Material eyeMat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        eyeMat.color = new Color(1f, 0.1f, 0.05f);
        eyeMat.EnableKeyword("_EMISSION");
        eyeMat.SetColor("_EmissionColor", new Color(4f, 0.3f, 0.1f));
        // The eyes sit at z 0.71, just past the head's front face at 0.7 (the head is 1.4 deep),
        // so they poke out of the cube.
        CreateEye(bodyVisual.transform, new Vector3(-0.35f, 5.1f, 0.71f), eyeMat);
        CreateEye(bodyVisual.transform, new Vector3(0.35f, 5.1f, 0.71f), eyeMat);

        // Arms — thick, muscular
        GameObject armLObj = MakePart("Visual_ArmL", bodyVisual.transform, new Vector3(-1.8f, 3f, 0f),
            new Vector3(1.0f, 2.8f, 1.0f), mat);
        GameObject armRObj = MakePart("Visual_ArmR", bodyVisual.transform, new Vector3(1.8f, 3f, 0f),
            new Vector3(1.0f, 2.8f, 1.0f), mat);
        armL = armLObj.transform;
        armR = armRObj.transform;
        armLRestPos = armL.localPosition;
        armRRestPos = armR.localPosition;

        // Legs — thick stompers
        GameObject legLObj = MakePart("Visual_LegL", bodyVisual.transform, new Vector3(-0.6f, 0.8f, 0f),
            new Vector3(0.9f, 1.8f, 1f), mat);
        GameObject legRObj = MakePart("Visual_LegR", bodyVisual.transform, new Vector3(0.6f, 0.8f, 0f),
            new Vector3(0.9f, 1.8f, 1f), mat);
        legL = legLObj.transform;
        legR = legRObj.transform;
        legLRestPos = legL.localPosition;
        legRRestPos = legR.localPosition;

        // Shoulder spikes
        MakePart("Visual_SpikeL", bodyVisual.transform, new Vector3(-1.6f, 4.8f, 0f),
            new Vector3(0.5f, 1f, 0.5f), mat).transform.localRotation = Quaternion.Euler(0, 0, 25f);
        // The two shoulder spikes tilt 25 degrees about z in opposite directions.
        MakePart("Visual_SpikeR", bodyVisual.transform, new Vector3(1.6f, 4.8f, 0f),
            new Vector3(0.5f, 1f, 0.5f), mat).transform.localRotation = Quaternion.Euler(0, 0, -25f);

        // Glow light
        GameObject glowObj = new GameObject("BossGlow");
        // The light is a direct child of the boss, not of Visual_Root, so the death shrink of
        // bodyVisual leaves it in place. Update pulses its intensity and DeathRoutine fades it
        // out.
        glowObj.transform.SetParent(transform, false);
        glowObj.transform.localPosition = new Vector3(0f, 5f, 0f);
        glowLight = glowObj.AddComponent<Light>();
        glowLight.type = LightType.Point;
        glowLight.color = new Color(1f, 0.2f, 0.1f);
        glowLight.intensity = 3f;
        glowLight.range = 12f;
    }

    /// <summary>
    /// Creates a cube primitive and removes the BoxCollider it comes with, so body parts add no
    /// collision beyond the capsule. It assigns the shared material rather than an instance, so
    /// FlashBody tints every part.
    /// </summary>
    private GameObject MakePart(string name, Transform parent, Vector3 localPos, Vector3 localScale, Material mat)
    {
        GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
        part.name = name;
        part.transform.SetParent(parent, false);
        part.transform.localPosition = localPos;
        part.transform.localScale = localScale;

        Collider col = part.GetComponent<Collider>();
        if (col != null) DestroyImmediate(col);

        part.GetComponent<Renderer>().sharedMaterial = mat;
        return part;
    }

    /// <summary>
    /// Works like MakePart but makes a 0.22-unit sphere; the L or R suffix in the name comes from
    /// the sign of x.
    /// </summary>
    private void CreateEye(Transform parent, Vector3 localPos, Material mat)
    {
        GameObject eye = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        eye.name = "Eye_" + (localPos.x < 0 ? "L" : "R");
        eye.transform.SetParent(parent, false);
        eye.transform.localPosition = localPos;
        eye.transform.localScale = Vector3.one * 0.22f;

        Collider col = eye.GetComponent<Collider>();
        if (col != null) DestroyImmediate(col);
        eye.GetComponent<Renderer>().sharedMaterial = mat;
    }

    private void BuildHealthBar()
    {
        // Created at the scene root rather than under the boss, so it outlives the boss object
        // unless DeathRoutine destroys it explicitly.
        GameObject barObj = new GameObject("BossHealthBar_Runtime");
        healthBarUI = barObj.AddComponent<BossHealthBar>();
        healthBarUI.SetBoss(this);
    }

    // ═══════════════════════════════════════════════════════════════════
    // UPDATE
    // ═══════════════════════════════════════════════════════════════════

    private void Update()
    {
        // Update stays idle until Initialise supplies a player, and stops for good once isDead is
        // set.
        if (isDead || playerTransform == null) return;

        // ── Activation: wait for gameplay to start
        if (!hasActivated)
        {
            // While timeScale is near 0 the boss does nothing. The first unpaused frame starts the
            // cooldown clock and a 1.5-second grace. Because the cooldown counts from that frame,
            // the first attack comes no earlier than 3 seconds after activation.
            if (Time.timeScale < 0.01f) return;
            hasActivated = true;
            lastAttackTime = Time.time;
            activationGrace = 1.5f;
        }

        if (activationGrace > 0f)
        {
            // Time.deltaTime is scaled, so the grace does not run down while the game is paused
            // again.
            activationGrace -= Time.deltaTime;
            return;
        }

        // This runs every frame before the attack coroutines resume. During the smash hop, the
        // coroutine's height offset is applied after this snap, so the jump still shows.
        SnapToTerrain();

        // ── Glow pulse
        if (glowLight != null)
            glowLight.intensity = 2.5f + Mathf.Sin(Time.time * 3f) * 0.5f;

        // ── Face player (y-axis only)
        Vector3 toPlayer = playerTransform.position - transform.position;
        // Distance and facing ignore height, so a player on a ledge counts by horizontal distance
        // only.
        toPlayer.y = 0f;
        float dist = toPlayer.magnitude;

        // Turning is skipped when the player is within 0.1 units horizontally, where the direction
        // would be undefined.
        if (toPlayer.sqrMagnitude > 0.01f)
        {
            Quaternion targetRot = Quaternion.LookRotation(toPlayer.normalized);
            // Slerp by 5 * deltaTime covers a fraction of the remaining angle each frame, about 8%
            // at 60 fps, so the turn eases into the target. Turning happens before the isAttacking
            // check, so the boss keeps tracking the player during an attack.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, 5f * Time.deltaTime);
        }

        // ── Attack logic (priority: smash > slam > spikes)
        if (isAttacking) return;

        // Only the smallest matching range fires. At distance 5 the smash test (below 4) fails and
        // the slam runs; at 10 the spike runs; at 14 or more nothing fires and the boss keeps
        // walking. Each branch returns, so the boss does not move on the frame an attack starts.
        if (Time.time - lastAttackTime > attackCooldown)
        {
            if (dist < smashRange)
            {
                lastAttackTime = Time.time;
                StartCoroutine(GroundSmashAttack());
                return;
            }
            else if (dist < slamRange)
            {
                lastAttackTime = Time.time;
                StartCoroutine(SlamAttack());
                return;
            }
            else if (dist < attackRange)
            {
                lastAttackTime = Time.time;
                StartCoroutine(GroundSpikeAttack());
                return;
            }
        }

        // ── Move toward player (stomp-step)
        if (dist > smashRange * 0.7f)
        {
            // The boss closes in until it is 2.8 units away (70% of the 4-unit smash range), so it
            // ends up inside smash range. Its position is clamped to a 56 by 56 square centred on
            // the world origin.
            Vector3 dir = toPlayer.normalized;
            Vector3 newPos = transform.position + dir * moveSpeed * Time.deltaTime;
            newPos.x = Mathf.Clamp(newPos.x, -28f, 28f);
            newPos.z = Mathf.Clamp(newPos.z, -28f, 28f);
            transform.position = newPos;

            AnimateWalk(Time.deltaTime);
        }
        else
        {
            // On frames where the boss is close enough not to move, the limbs ease back to their
            // rest pose.
            AnimateIdle(Time.deltaTime);
        }
    }

    // ═══════════════════════════════════════════════════════════════════
    // ANIMATION
    // ═══════════════════════════════════════════════════════════════════

    private void AnimateWalk(float dt)
    {
        // Returns if BuildVisual has not run. Stride speed scales with moveSpeed: at 4, walkCycle
        // grows by 4.8 radians per second, which is a full stride about every 1.3 seconds.
        if (legL == null || legR == null || armL == null || armR == null) return;

        // Stomp-step cycle
        walkCycle += dt * moveSpeed * 1.2f;
        // Positive phase lifts the left leg and swings it forward; negative phase does the same
        // for the right leg, so the legs alternate. Because of the Max with 0, each leg only rises
        // and never sinks below rest.
        float stompPhase = Mathf.Sin(walkCycle);

        // Boss stomps heavier — bigger thigh swing
        float thighSwing = 0.6f;
        float stompUp = 0.3f;

        // Legs — lift + swing
        legL.localPosition = legLRestPos + new Vector3(
            0f,
            Mathf.Max(0f, stompPhase) * stompUp,
            stompPhase * thighSwing
        );
        legR.localPosition = legRRestPos + new Vector3(
            0f,
            Mathf.Max(0f, -stompPhase) * stompUp,
            -stompPhase * thighSwing
        );

        // Arms — swing opposite to legs (thicker swing)
        float armSwing = 0.4f;
        // Each arm moves opposite to the leg on its side: when the left leg swings forward 0.6,
        // the left arm swings back 0.4.
        armL.localPosition = armLRestPos + new Vector3(0f, 0f, -stompPhase * armSwing);
        armR.localPosition = armRRestPos + new Vector3(0f, 0f, stompPhase * armSwing);

        // Subtle body bob (heavier weight = less bounce)
        if (bodyVisual != null)
        {
            // Abs makes the bob peak twice per stride, once on each step, at up to 0.1 units.
            float bob = Mathf.Abs(stompPhase) * 0.1f;
            bodyVisual.transform.localPosition = new Vector3(0f, bob, 0f);
        }
    }

    private void AnimateIdle(float dt)
    {
        // Only legL is checked because BuildVisual assigns all four limbs together.
        if (legL == null) return;

        // blend is a per-frame fraction (about 0.13 at 60 fps), so the limbs approach rest
        // exponentially rather than over a fixed time.
        float blend = 8f * dt;
        legL.localPosition = Vector3.Lerp(legL.localPosition, legLRestPos, blend);
        legR.localPosition = Vector3.Lerp(legR.localPosition, legRRestPos, blend);
        armL.localPosition = Vector3.Lerp(armL.localPosition, armLRestPos, blend);
        armR.localPosition = Vector3.Lerp(armR.localPosition, armRRestPos, blend);

        if (bodyVisual != null)
            bodyVisual.transform.localPosition = Vector3.Lerp(
                bodyVisual.transform.localPosition, Vector3.zero, blend);
    }

    // ═══════════════════════════════════════════════════════════════════
    // ATTACKS
    // ═══════════════════════════════════════════════════════════════════

    /// <summary>
    /// Ground spike attack — boss flashes and swells, then launches a spike
    /// along the ground toward the player.
    /// </summary>
    private IEnumerator GroundSpikeAttack()
    {
        // isAttacking is set first, so Update neither starts another attack nor moves until the
        // flag clears at the end. The whole attack takes about 1.4 seconds: a 0.8-second wind-up
        // plus 0.6 seconds of recovery.
        isAttacking = true;

        // ── Wind-up: flash red + swell slightly
        FlashBody(new Color(1f, 0.3f, 0.1f), 0.8f);
        // The flash runs on its own coroutine while this one waits for the 0.8-second swell to
        // finish.
        yield return ScalePulse(0.8f, 1.15f);

        // ── Spawn spike that travels toward player
        if (playerTransform != null)
        {
            // Spawn spike on the ground in front of the boss
            Vector3 spawnPos = transform.position + transform.forward * 2.5f; // closer to boss
            // The spawn point is placed 0.1 above the terrain beneath it; without terrain it keeps
            // the boss's own height.
            if (Terrain.activeTerrain != null)
            {
                float h = Terrain.activeTerrain.SampleHeight(spawnPos) +
                          Terrain.activeTerrain.transform.position.y + 0.1f;
                spawnPos.y = h;
            }

            // Direction is measured from the spawn point, not from the boss, so the spike heads at
            // the player even if the boss has not finished turning.
            Vector3 flatToPlayer = playerTransform.position - spawnPos;
            flatToPlayer.y = 0f; // spike travels horizontally on the ground
            Vector3 dir = flatToPlayer.normalized;

            GameObject spike = spikePrefab != null
                ? Instantiate(spikePrefab, spawnPos, Quaternion.LookRotation(dir))
                : CreateRuntimeSpike(spawnPos, dir);

            // Launch gives the spike its direction, the round-scaled damage and runData. A prefab
            // without a BossSpike component is spawned here but never launched.
            var script = spike.GetComponent<BossSpike>();
            if (script != null) script.Launch(dir, attackDamage, runData);
        }

        AudioManager.PlayAt(AudioManager.SFX.BossSmash, transform.position, 0.8f);

        // ── Recovery
        yield return new WaitForSeconds(0.6f);
        isAttacking = false;
    }

    private GameObject CreateRuntimeSpike(Vector3 pos, Vector3 dir)
    {
        GameObject spike = new GameObject("BossSpike_Runtime");
        spike.transform.position = pos;
        spike.transform.rotation = Quaternion.LookRotation(dir);
        spike.AddComponent<BossSpike>();
        return spike;
    }

    /// <summary>
    /// Close-range ground smash — boss hops and lands with ground VFX,
    /// damaging the player if close.
    /// </summary>
    private IEnumerator GroundSmashAttack()
    {
        // The hop lands after 0.4 s and is followed by 0.6 s of recovery, about 1 second in total.
        isAttacking = true;

        // ── Wind-up: hop
        FlashBody(new Color(1f, 0.5f, 0.2f), 1.2f);

        Vector3 basePos = transform.position;
        float jumpHeight = 3f;
        float jumpDuration = 0.4f;
        float elapsed = 0f;

        while (elapsed < jumpDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / jumpDuration;
            // A sine over half a turn makes a single arc: 2.1 units up at 0.1 s, the full 3 at 0.2
            // s, and back to base at 0.4 s. The last frame can pass t = 1, dipping slightly below
            // base, which SnapToTerrain then corrects.
            float yOff = Mathf.Sin(t * Mathf.PI) * jumpHeight;
            transform.position = basePos + Vector3.up * yOff;
            yield return null;
        }
        SnapToTerrain();

        // ── Ground smash impact
        AudioManager.PlayAt(AudioManager.SFX.BossSmash, transform.position, 1.2f);
        PlayerController.ShakeCamera(0.15f, 0.3f);

        if (playerTransform != null)
        {
            Vector3 toTarget = playerTransform.position - transform.position;
            toTarget.y = 0f;
            // The hit test uses horizontal distance at landing, with one unit of leeway: below 5
            // units at the default smash range. A player who leaves during the 0.4-second hop
            // escapes.
            if (toTarget.magnitude < smashRange + 1f && runData != null)
            {
                runData.TakeDamage(attackDamage);
                AudioManager.Play(AudioManager.SFX.Hurt, 0.9f);
                // Game over is raised when this hit leaves player health at or below 0; the ?.
                // skips the call when no GameManager exists.
                if (runData.playerHealth <= 0) GameManager.Instance?.OnGameOver();
            }
        }

        SpawnSmashVfx(transform.position);

        // isAttacking clears only after this pause, so the boss stands still for 0.6 s after
        // landing.
        yield return new WaitForSeconds(0.6f);
        isAttacking = false;
    }

    /// <summary>
    /// Slam from a distance — boss raises both arms high, pauses, then
    /// slams down with extra damage and a larger shockwave.
    /// Player must run to avoid it.
    /// </summary>
    private IEnumerator SlamAttack()
    {
        // The slam takes about 1.7 seconds: a 0.6 raise, a 0.15 hold, a 0.15 strike, a 0.5
        // recovery and a final 0.3 rest.
        isAttacking = true;

        // ── Wind-up: raise arms high
        FlashBody(new Color(1f, 0.1f, 0.05f), 1.5f);

        float raiseTime = 0.6f;
        float elapsed = 0f;

        Vector3 armLRaised = armLRestPos + new Vector3(-0.3f, 3.5f, 1f);
        // The raised poses are 3.5 units up and 1 forward of rest, with each arm 0.3 further out.
        Vector3 armRRaised = armRRestPos + new Vector3(0.3f, 3.5f, 1f);

        while (elapsed < raiseTime)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / raiseTime;
            // Squaring t eases in: at half the raise time the arms have covered a quarter of the
            // distance, then speed up toward the top. Vector3.Lerp clamps t, so a last frame that
            // overshoots stops at the raised pose.
            float eased = t * t;

            // Raise arms high above head
            if (armL != null)
                armL.localPosition = Vector3.Lerp(armLRestPos, armLRaised, eased);
            if (armR != null)
                armR.localPosition = Vector3.Lerp(armRRestPos, armRRaised, eased);

            // Lean back slightly as arms rise
            if (bodyVisual != null)
                bodyVisual.transform.localRotation = Quaternion.Euler(-8f * eased, 0f, 0f);

            yield return null;
        }

        // ── Brief pause at peak height — telegraph the slam
        yield return new WaitForSeconds(0.15f);

        // ── Slam down — fast arm descent
        float slamTime = 0.15f;
        elapsed = 0f;

        // The strike pose is 0.5 below and 1.5 units in front of rest.
        Vector3 armLSlam = armLRestPos + new Vector3(0f, -0.5f, 1.5f);
        Vector3 armRSlam = armRRestPos + new Vector3(0f, -0.5f, 1.5f);

        while (elapsed < slamTime)
        {
            elapsed += Time.deltaTime;
            // Clamp01 keeps the arm path and the lean, which goes from -8 to 12 degrees about x,
            // within range when a frame overshoots 0.15 s.
            float t = Mathf.Clamp01(elapsed / slamTime);

            if (armL != null)
                armL.localPosition = Vector3.Lerp(armLRaised, armLSlam, t);
            if (armR != null)
                armR.localPosition = Vector3.Lerp(armRRaised, armRSlam, t);

            // Lean forward into the slam
            if (bodyVisual != null)
                bodyVisual.transform.localRotation = Quaternion.Euler(Mathf.Lerp(-8f, 12f, t), 0f, 0f);

            yield return null;
        }

        // ── IMPACT — big slam
        AudioManager.PlayAt(AudioManager.SFX.BossSmash, transform.position, 1.5f);
        PlayerController.ShakeCamera(0.4f, 0.5f);

        if (playerTransform != null)
        {
            Vector3 toTarget = playerTransform.position - transform.position;
            toTarget.y = 0f;
            // The range is checked at impact, not when the slam began, so leaving the 7-unit range
            // during the 0.9-second wind-up avoids the hit. Damage is one more than the smash: 3
            // at round 12.
            if (toTarget.magnitude < slamRange && runData != null)
            {
                // One more damage than the base attack
                int slamDamage = attackDamage + 1;
                runData.TakeDamage(slamDamage);
                AudioManager.Play(AudioManager.SFX.Hurt, 0.9f);
                if (runData.playerHealth <= 0) GameManager.Instance?.OnGameOver();
            }
        }

        SpawnSmashVfx(transform.position);
        // Both effects spawn at the boss's feet; the shockwave adds a faster, denser ring on top
        // of the dust.
        SpawnSlamShockwave(transform.position);

        // ── Recovery: arms return to rest
        elapsed = 0f;
        // Recovery runs from a fixed 12-degree lean back to upright over 0.5 s, while the arms
        // return from the strike pose.
        float recoveryTime = 0.5f;
        while (elapsed < recoveryTime)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / recoveryTime;

            if (armL != null)
                armL.localPosition = Vector3.Lerp(armLSlam, armLRestPos, t);
            if (armR != null)
                armR.localPosition = Vector3.Lerp(armRSlam, armRRestPos, t);

            if (bodyVisual != null)
                bodyVisual.transform.localRotation = Quaternion.Slerp(
                    Quaternion.Euler(12f, 0f, 0f), Quaternion.identity, t);

            yield return null;
        }

        // Ensure clean reset
        if (bodyVisual != null) bodyVisual.transform.localRotation = Quaternion.identity;
        if (armL != null) armL.localPosition = armLRestPos;
        if (armR != null) armR.localPosition = armRRestPos;

        yield return new WaitForSeconds(0.3f);
        isAttacking = false;
    }

    /// <summary>
    /// Builds a one-shot particle system in code: no continuous emission, a single burst of 60
    /// particles at time 0 from a circle of radius 2.5, falling under 1.2 gravity.
    /// </summary>
    private void SpawnSmashVfx(Vector3 pos)
    {
        GameObject vfx = new GameObject("SmashVFX");
        vfx.transform.position = pos + Vector3.up * 0.1f;

        var ps = vfx.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.duration = 0.5f;
        main.loop = false;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.2f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(4f, 10f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.3f, 0.8f);
        main.startColor = new Color(0.6f, 0.4f, 0.3f, 1f);
        main.gravityModifier = 1.2f;

        var emission = ps.emission;
        emission.rateOverTime = 0;
        emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 60) });

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 2.5f;

        var ren = ps.GetComponent<ParticleSystemRenderer>();
        ren.material = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit"));
        ren.material.SetColor("_BaseColor", new Color(0.6f, 0.4f, 0.3f, 1f));

        // The material is destroyed on the same 2-second delay as the object, because a material
        // created in code is not freed when its GameObject is destroyed.
        Destroy(vfx, 2f);
        Destroy(ren.material, 2f);
    }

    /// <summary>
    /// Built the same way as SpawnSmashVfx, but with 100 faster, smaller particles from a tighter
    /// 1-unit circle and lighter gravity, so they spread as a wide ring; it lives for 3 s.
    /// </summary>
    private void SpawnSlamShockwave(Vector3 pos)
    {
        GameObject vfx = new GameObject("SlamShockwave");
        vfx.transform.position = pos + Vector3.up * 0.2f;

        var ps = vfx.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.duration = 0.3f;
        main.loop = false;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.5f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(8f, 14f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.15f, 0.4f);
        main.startColor = new Color(0.8f, 0.3f, 0.1f, 0.8f);
        main.gravityModifier = 0.5f;

        var emission = ps.emission;
        emission.rateOverTime = 0;
        emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 100) });

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 1f;

        var ren = ps.GetComponent<ParticleSystemRenderer>();
        ren.material = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit"));
        ren.material.SetColor("_BaseColor", new Color(1f, 0.4f, 0.15f, 1f));

        Destroy(vfx, 3f);
        Destroy(ren.material, 3f);
    }

    // ═══════════════════════════════════════════════════════════════════
    // DAMAGE & DEATH
    // ═══════════════════════════════════════════════════════════════════

    public bool TakeHit(int damage)
    {
        // Returns true only for the hit that brings health to 0 or below. Any later hit returns
        // false without changing health, so a kill is reported once. Overkill is not capped, so
        // health can go negative.
        if (isDead) return false;

        currentHealth -= damage;
        // The 0.15-second white flash replaces any flash in progress, including an attack's
        // wind-up flash.
        FlashBody(Color.white, 0.15f);

        if (healthBarUI != null)
            healthBarUI.Refresh();

        if (currentHealth <= 0)
        {
            isDead = true;
            // A slam, smash or spike still winding up must not hit or move the dead boss.
            StopAllCoroutines();
            StartCoroutine(DeathRoutine());
            return true; // Confirmed kill
        }

        return false;
    }

    /// <summary>
    /// Runs once, started by TakeHit after every other coroutine was stopped. Balls, score and
    /// pickups come at the start; the blood effect, the spawner notice and the removal follow after
    /// the 2-second sink.
    /// </summary>
    private IEnumerator DeathRoutine()
    {
        AudioManager.PlayAt(AudioManager.SFX.BossDeath, transform.position, 1.5f);

        // ── Drop rewards immediately
        if (runData != null)
        {
            runData.AddPlinkoBalls(3);
            runData.AddScore(500);
        }

        // Pickups land 0.3 above the terrain under the boss; without terrain they sit 0.5 above
        // the boss's position.
        Vector3 dropPos = transform.position + Vector3.up * 0.5f;
        if (Terrain.activeTerrain != null)
        {
            float h = Terrain.activeTerrain.SampleHeight(dropPos) +
                      Terrain.activeTerrain.transform.position.y;
            dropPos.y = h + 0.3f;
        }

        if (ammoPickupPrefab != null)
            Instantiate(ammoPickupPrefab, dropPos + new Vector3(1f, 0f, 0f), Quaternion.identity);
        if (healthPickupPrefab != null)
            Instantiate(healthPickupPrefab, dropPos + new Vector3(-1f, 0f, 0f), Quaternion.identity);

        // ── Disable hitbox
        if (hitbox != null)
            hitbox.enabled = false;

        // ── Collapse + sink
        float sinkDuration = 2f;
        // The body sinks 4 units over 2 seconds while bodyVisual shrinks to 30% and the glow fades
        // to 0. Update has returned ever since isDead was set, so nothing snaps the body back to
        // the ground.
        float elapsed = 0f;
        Vector3 startPos = transform.position;

        while (elapsed < sinkDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / sinkDuration;

            transform.position = startPos + Vector3.down * (t * 4f);

            if (bodyVisual != null)
                bodyVisual.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.3f, t);

            if (glowLight != null)
                glowLight.intensity = Mathf.Lerp(3f, 0f, t);

            yield return null;
        }

        // Blood splat
        GameObject bloodPrefab = Resources.Load<GameObject>("BloodExplosion");
        if (bloodPrefab != null)
        {
            // The splat uses startPos, where the boss stood before sinking, and is scaled up 2.5
            // times. It is loaded by name from a Resources folder and skipped if it is missing.
            var vfx = Instantiate(bloodPrefab, startPos + Vector3.up * 0.5f, Quaternion.identity);
            vfx.transform.localScale *= 2.5f;
            Destroy(vfx, 3f);
        }

        // Notify spawner
        var spawner = Object.FindAnyObjectByType<EnemySpawner>();
        // The spawner is looked up by search at death time rather than stored; if none exists, the
        // defeat goes unreported.
        if (spawner != null)
            spawner.OnBossDefeated();

        if (healthBarUI != null)
            Destroy(healthBarUI.gameObject);

        // Destroying the boss also ends this coroutine, so this is its last step.
        Destroy(gameObject);
    }

    // ═══════════════════════════════════════════════════════════════════
    // VISUAL FEEDBACK
    // ═══════════════════════════════════════════════════════════════════

    private void FlashBody(Color color, float duration)
    {
        // Does nothing before BuildVisual has set bodyMaterial. Stopping the previous flash first
        // keeps two routines from writing the emission colour on the same frames.
        if (bodyMaterial == null) return;
        if (flashRoutine != null) StopCoroutine(flashRoutine);
        flashRoutine = StartCoroutine(FlashRoutine(color, duration));
    }

    private IEnumerator FlashRoutine(Color flashColor, float duration)
    {
        bodyMaterial.EnableKeyword("_EMISSION");
        // Emission starts at 1.5 times the colour and fades linearly to black. With a duration of
        // 0.8, it is at half strength 0.4 s in.
        bodyMaterial.SetColor("_EmissionColor", flashColor * 1.5f);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            bodyMaterial.SetColor("_EmissionColor",
                Color.Lerp(flashColor * 1.5f, Color.black, elapsed / duration));
            yield return null;
        }
        bodyMaterial.SetColor("_EmissionColor", Color.black);
    }

    /// <summary>
    /// Swells bodyVisual from unit scale to peakScale over the first half of the duration and back
    /// over the second; 0.8 s with a peak of 1.15 reaches 1.15 at 0.4 s. It takes the rest scale to
    /// be 1. Without a body it still waits the full duration, so the attack keeps its timing.
    /// </summary>
    private IEnumerator ScalePulse(float duration, float peakScale)
    {
        if (bodyVisual == null) { yield return new WaitForSeconds(duration); yield break; }

        Vector3 baseScale = Vector3.one;
        float elapsed = 0f;
        float half = duration * 0.5f;

        while (elapsed < half)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / half;
            bodyVisual.transform.localScale = Vector3.Lerp(baseScale, baseScale * peakScale, t);
            yield return null;
        }

        elapsed = 0f;
        while (elapsed < half)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / half;
            bodyVisual.transform.localScale = Vector3.Lerp(baseScale * peakScale, baseScale, t);
            yield return null;
        }

        bodyVisual.transform.localScale = baseScale;
    }
}
