/*
 * Runs one pooled zombie. Initialise builds its stats, model, body and head colliders and modifier
 * effects from an EnemyData and a flag set. FixedUpdate pushes its Rigidbody toward the player,
 * and Update checks for contact or for a fall far below the player. Hits lower health and flash
 * the model's renderers through one shared MaterialPropertyBlock; a lethal hit starts a coroutine
 * that topples the body and later returns the object to the pool. Contact damages the player
 * through runData once per activation, then despawns. OnDisable destroys the per-spawn children so
 * that the next Initialise on the reused object starts clean.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Zombie controller.
/// Zombie spawns, runs straight at the player, takes hits and dies,
/// or damages the player on contact and despawns.
/// </summary>
public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// ReturnToPool looks up the pool by this tag, so it must match the tag the pool was registered
    /// under.
    /// </summary>
    private const string EnemyPoolTag = "Enemy";
    // Reach threshold: how close a zombie must get before despawning on contact.
    /// <summary>
    /// Compared against squared horizontal distance, so the reach radius is 1.5 units; changing the
    /// radius means squaring the new value here.
    /// </summary>
    private const float ReachDistanceSq = 2.25f; // 1.5 * 1.5 — avoids per-frame Sqrt
    /// <summary>
    /// Used by Update's reach test and by the recheck in OnReachedPlayer, so contact fails when the
    /// player stands a metre or more above or below.
    /// </summary>
    private const float ReachMaxYDiff = 1f;
    /// <summary>
    /// Each modifier factor is multiplied by the stack multiplier from SetupStats, not applied
    /// alone.
    /// </summary>
    private const float SpeedModifierMultiplier = 1.6f;
    private const float DamageModifierMultiplier = 2.5f;
    private const float HealthModifierMultiplier = 2f;
    /// <summary>
    /// Added to modelScale rather than multiplied, in the same way in SetupModel, SetupHitbox,
    /// SetupHeadHitbox and SetupHeadExplosion, so these four stay in step: a 1.0 model becomes
    /// 1.25.
    /// </summary>
    private const float HealthModifierScaleBonus = 0.25f;

    [Header("Data")]
    [SerializeField] private RunData runData;

    [Header("Hit Feedback")]
    [SerializeField] private Color hitFlashColor      = new Color(1f, 0.15f, 0.15f, 1f);
    [SerializeField] private float hitFlashDuration   = 0.08f;

    [Header("VFX — one prefab per modifier")]
    [SerializeField] private GameObject speedVfxPrefab;
    [SerializeField] private GameObject damageVfxPrefab;
    [SerializeField] private GameObject healthVfxPrefab;

    [Header("Animation")]
    [SerializeField] private RuntimeAnimatorController movementAnimatorController;

    // Targeting
    private Transform playerTransform;

    // Stats / identity
    private EnemyData enemyData;
    /// <summary>
    /// A bit combination, so each flag is tested on its own with a mask, and any mix of the three
    /// can be active at once.
    /// </summary>
    private Modifier activeModifiers;
    private int currentHealth;
    private int damageToPlayer;
    private float effectiveSpeed;

    // Runtime model
    private GameObject spawnedModel;

    // Modifier VFX instances (at most 3)
    private GameObject speedVfxInstance;
    private GameObject damageVfxInstance;
    private GameObject healthVfxInstance;

    /// <summary>
    /// Index-aligned with originalRendererColors and colorPropertyType; all three are rebuilt
    /// together by CacheHitFlashRenderers.
    /// </summary>
    private Renderer[]         cachedRenderers;
    private Color[]            originalRendererColors;
    // 0=none, 1=_BaseColor, 2=_Color — pre-cached at spawn to avoid per-flash shader lookups
    private int[]              colorPropertyType;
    private MaterialPropertyBlock hitFlashBlock;
    /// <summary>
    /// Held so that a new hit can stop the running flash timer before it restores colours, and so
    /// OnDisable can stop it.
    /// </summary>
    private Coroutine          hitFlashCoroutine;

    // Collider
    private BoxCollider hitboxCollider;
    /// <summary>
    /// Created anew by each Initialise as a child, and destroyed in OnDisable with the model and
    /// the VFX.
    /// </summary>
    private GameObject headHitboxObj;

    // State
    private bool hasDealtDamageThisActivation;
    /// <summary>
    /// Gates Update, FixedUpdate, TakeHit and TakeHeadshot; it is set by a lethal hit and cleared
    /// only in OnEnable.
    /// </summary>
    private bool isDead;

    private Rigidbody rb;

    /// <summary>
    /// Values are distinct powers of two, so OR-ing flags never collides; None means no bits set.
    /// </summary>
    [System.Flags]
    public enum Modifier
    {
        None   = 0,
        Speed  = 1,
        Damage = 2,
        Health = 4,
    }

    /// <summary>
    /// SetupModel must run before any hit, because it caches the renderers the flash uses. Until
    /// this runs, effectiveSpeed keeps its default of zero, so FixedUpdate applies no push.
    /// </summary>
    public void Initialise(EnemyData data, Modifier modifiers, Transform player)
    {
        enemyData        = data;
        activeModifiers  = modifiers;
        playerTransform  = player;

        SetupStats();
        SetupModel();
        SetupHitbox();
        SetupHeadHitbox();
        SetupVfx();
    }

    // ------------------------------------------------------------------ lifecycle

    private void OnDisable()
    {
        // Reset here as well as in OnEnable, so a reused object can always deal contact damage
        // again.
        hasDealtDamageThisActivation = false;

        // Clears the handle as well, so TriggerHitFlash on the next activation doesn't try to stop
        // a stale coroutine.
        if (hitFlashCoroutine  != null) { StopCoroutine(hitFlashCoroutine);      hitFlashCoroutine  = null; }

        // The model and the head hitbox are per-spawn children that Initialise rebuilds, so they
        // are destroyed rather than kept.
        if (spawnedModel != null) { Destroy(spawnedModel); spawnedModel = null; }
        if (headHitboxObj != null) { Destroy(headHitboxObj); headHitboxObj = null; }
        DestroyVfxInstance(ref speedVfxInstance);
        DestroyVfxInstance(ref damageVfxInstance);
        DestroyVfxInstance(ref healthVfxInstance);
    }

    private void OnEnable()
    {
        isDead = false;
        hasDealtDamageThisActivation = false;

        // The body BoxCollider survives reuse but DeathRoutine disables it, so it is found or
        // added and re-enabled on every activation.
        if (hitboxCollider == null)
            hitboxCollider = GetComponent<BoxCollider>();
        if (hitboxCollider == null)
            hitboxCollider = gameObject.AddComponent<BoxCollider>();
        hitboxCollider.enabled   = true;
        hitboxCollider.isTrigger = false;

        // Awake runs before the first OnEnable, so rb is set here. This undoes DeathRoutine's
        // release of all constraints and clears the velocity left over from the topple.
        if (rb != null)
        {
            rb.constraints     = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            rb.linearVelocity  = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }

    private void Awake()
    {
        // The settings below apply only when a Rigidbody has to be added; a Rigidbody already on
        // the prefab keeps its own values.
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
            rb.mass        = 50f;
            rb.linearDamping = 2f;
            rb.angularDamping = 2f;
            rb.useGravity  = true;
            rb.isKinematic = false;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }
    }

    // ------------------------------------------------------------------ update

    private void Update()
    {
        // A dying body is left to the death coroutine: no fall check, no contact and no player
        // lookup.
        if (isDead) return;

        // Kill zombie if it fell through the map
        if (playerTransform != null && transform.position.y < playerTransform.position.y - 15f)
        {
            // 15 units below the player counts as fallen through the map; the zombie goes back to
            // the pool without the death routine.
            ReturnToPool();
            return;
        }

        if (playerTransform == null)
        {
            // Searched by tag every frame until found; FixedUpdate does nothing while
            // playerTransform is null.
            GameObject fallbackPlayer = GameObject.FindGameObjectWithTag("Player");
            if (fallbackPlayer != null)
                playerTransform = fallbackPlayer.transform;
            else
                return;
        }

        // Vertical and horizontal gaps are tested apart. For example, an offset of (1.2, 0.3, 0.5)
        // gives a squared horizontal distance of 1.44 + 0.25 = 1.69 < 2.25 and a yDiff of 0.3 < 1,
        // so this counts as contact.
        Vector3 delta = playerTransform.position - transform.position;
        float yDiff = Mathf.Abs(delta.y);
        delta.y = 0f;

        if (delta.sqrMagnitude < ReachDistanceSq && yDiff < ReachMaxYDiff && transform.position.y >= playerTransform.position.y - ReachMaxYDiff)
        {
            // Return either way: OnReachedPlayer despawns the zombie, so nothing after it should
            // run this frame.
            OnReachedPlayer();
            return;
        }
    }

    // ------------------------------------------------------------------ movement (Rigidbody)

    private void FixedUpdate()
    {
        // Movement stops at once on death, so the topple in DeathRoutine is left to physics alone.
        if (isDead || playerTransform == null) return;

        Vector3 direction = playerTransform.position - transform.position;
        direction.y = 0f;
        // A squared 0.01 is a 0.1-unit horizontal gap; below it the direction would be too short
        // to normalise reliably, so the push is skipped.
        if (direction.sqrMagnitude > 0.01f)
        {
            Vector3 moveDir = direction.normalized;

            // Obstacle avoidance: check ahead for obstacles (excluding player and zombies)
            RaycastHit hit;
            // The rays start half a unit above the pivot rather than at the feet.
            Vector3 castOrigin = transform.position + Vector3.up * 0.5f;
            // Looks 2 units ahead on all layers. Triggers are ignored, so head hitbox spheres
            // don't count as walls.
            if (Physics.Raycast(castOrigin, moveDir, out hit, 2f, ~0, QueryTriggerInteraction.Ignore))
            {
                // The player and any collider under an EnemyController count as passable, so
                // zombies push through each other instead of steering around.
                bool isObstacle = hit.collider.gameObject.tag != "Player" && hit.collider.GetComponentInParent<EnemyController>() == null;
                
                if (isObstacle)
                {
                    // Steer horizontally: check right and left
                    Vector3 right = Vector3.Cross(Vector3.up, moveDir);
                    bool rightFree = !Physics.Raycast(castOrigin, right, 2f, ~0, QueryTriggerInteraction.Ignore);
                    bool leftFree = !Physics.Raycast(castOrigin, -right, 2f, ~0, QueryTriggerInteraction.Ignore);

                    if (rightFree)
                    {
                        moveDir = (moveDir + right).normalized;
                    }
                    else if (leftFree)
                    {
                        moveDir = (moveDir - right).normalized;
                    }
                }
            }

            // VelocityChange ignores mass and replaces the horizontal velocity in one step. For
            // example, a target of 5 against a current 3 adds 2. The y part is zeroed so that
            // gravity and falling are left alone.
            Vector3 targetVel  = moveDir * effectiveSpeed;
            Vector3 velDelta   = targetVel - rb.linearVelocity;
            velDelta.y = 0f;
            rb.AddForce(velDelta, ForceMode.VelocityChange);

            // A squared 0.1 is about 0.32 units per second. Slower targets, such as an
            // effectiveSpeed of zero, don't turn the body.
            if (targetVel.sqrMagnitude > 0.1f)
            {
                Quaternion targetRot = Quaternion.LookRotation(moveDir);
                // At the default 0.02 s fixed step the factor is 0.2, so each physics step covers
                // a fifth of the remaining turn.
                rb.MoveRotation(Quaternion.Slerp(rb.rotation, targetRot, 10f * Time.fixedDeltaTime));
            }
        }

        // Terrain Clamp (ensure zombies don't sink below terrain if colliders fail)
        if (Terrain.activeTerrain != null)
        {
            // SampleHeight is relative to the terrain object, so the terrain's own world y is
            // added to compare with transform.position.
            float terrainY = Terrain.activeTerrain.SampleHeight(transform.position) + Terrain.activeTerrain.transform.position.y;
            // Only sinks of more than 0.1 units are corrected. The body is snapped onto the
            // surface and downward velocity is dropped, so it doesn't keep sinking.
            if (transform.position.y < terrainY - 0.1f)
            {
                Vector3 p = transform.position;
                p.y = terrainY;
                transform.position = p;
                
                Vector3 v = rb.linearVelocity;
                v.y = Mathf.Max(0f, v.y);
                rb.linearVelocity = v;
            }
        }
    }

    // ------------------------------------------------------------------ setup

    private void SetupStats()
    {
        // Without data the fallbacks are speed 5 × 1, health 1 and damage 1.
        float baseSpeed = runData != null ? runData.enemyMoveSpeed : 5f;
        float speedMult = enemyData != null ? enemyData.speedMultiplier : 1f;

        effectiveSpeed  = baseSpeed * speedMult;
        currentHealth   = enemyData != null ? enemyData.baseHealth : 1;
        damageToPlayer  = enemyData != null ? enemyData.damageOnReach : 1;

        int count = 0;
        if ((activeModifiers & Modifier.Speed)  != 0) count++;
        if ((activeModifiers & Modifier.Damage) != 0) count++;
        if ((activeModifiers & Modifier.Health) != 0) count++;

        // One modifier gives 1.0, two give 1.15 and three give 1.3. With no modifiers the value is
        // 0.85, but nothing below uses it then.
        float stackMultiplier = 1f + (count - 1) * 0.15f;
        
        // With all three flags, speed is 5 × 1.6 × 1.3 = 10.4. With Damage and Health, damage 3
        // becomes ceil(3 × 2.5 × 1.15 = 8.625) = 9 and health 4 becomes ceil(4 × 2 × 1.15 = 9.2) =
        // 10.
        if ((activeModifiers & Modifier.Speed)  != 0) effectiveSpeed *= SpeedModifierMultiplier * stackMultiplier;
        if ((activeModifiers & Modifier.Damage) != 0) damageToPlayer  = Mathf.CeilToInt(damageToPlayer * DamageModifierMultiplier * stackMultiplier);
        if ((activeModifiers & Modifier.Health) != 0) currentHealth   = Mathf.CeilToInt(currentHealth * HealthModifierMultiplier * stackMultiplier);
    }

    private void SetupHitbox()
    {
        if (hitboxCollider == null)
            hitboxCollider = GetComponent<BoxCollider>();
        if (hitboxCollider == null)
            hitboxCollider = gameObject.AddComponent<BoxCollider>();

        hitboxCollider.isTrigger = false;

        float modelScale = enemyData != null ? enemyData.modelScale : 1f;
        if ((activeModifiers & Modifier.Health) != 0)
            modelScale += HealthModifierScaleBonus;
        // runData's multiplier is raised to at least 1; with no runData a fixed 1.2 is used.
        float hitboxMul  = runData != null ? Mathf.Max(1f, runData.enemyHitboxMultiplier) : 1.2f;

        // With scale 1 and multiplier 1.2 the box is 1.44 × 1.92 × 1.44, centred 0.8 above the
        // pivot.
        hitboxCollider.center = new Vector3(0f, 0.8f * modelScale, 0f);
        hitboxCollider.size   = new Vector3(1.2f * modelScale * hitboxMul, 1.6f * modelScale * hitboxMul, 1.2f * modelScale * hitboxMul);
    }

    private void SetupHeadHitbox()
    {
        // Destroy is deferred to the end of the frame, but the reference is replaced right below,
        // so the old sphere is never reused.
        if (headHitboxObj != null) Destroy(headHitboxObj);

        float modelScale = enemyData != null ? enemyData.modelScale : 1f;
        if ((activeModifiers & Modifier.Health) != 0)
            modelScale += HealthModifierScaleBonus;

        headHitboxObj = new GameObject("HeadHitbox");
        headHitboxObj.transform.SetParent(transform, false);
        // Placed 1.8 × scale above the pivot, higher than the body box's unscaled 1.6 × scale
        // height.
        headHitboxObj.transform.localPosition = new Vector3(0f, 1.8f * modelScale, 0f);
        // Shares the body's layer, so layer-filtered queries that reach the body also reach the
        // head.
        headHitboxObj.layer = gameObject.layer;

        SphereCollider sc = headHitboxObj.AddComponent<SphereCollider>();
        // As a trigger it doesn't push physically, and queries must include triggers to find it;
        // the marker's owner field gives a path back to this controller.
        sc.isTrigger = true;
        sc.radius = 0.35f * modelScale;

        HeadshotMarker marker = headHitboxObj.AddComponent<HeadshotMarker>();
        marker.owner = this;
    }

    private void SetupModel()
    {
        // With no model, no renderers are cached, so the hit flash and the modifier tint do
        // nothing for this spawn.
        if (enemyData == null || enemyData.modelPrefab == null) return;

        spawnedModel = Instantiate(enemyData.modelPrefab, transform);
        spawnedModel.transform.localPosition = Vector3.zero;
        spawnedModel.transform.localRotation = Quaternion.identity;
        
        float modelScale = enemyData.modelScale;
        if ((activeModifiers & Modifier.Health) != 0)
            modelScale += HealthModifierScaleBonus;
        spawnedModel.transform.localScale    = Vector3.one * modelScale;

        Animator animator = spawnedModel.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            if (movementAnimatorController != null)
                animator.runtimeAnimatorController = movementAnimatorController;
            // Root motion is off so the Rigidbody alone sets position, and animation can't fight
            // the physics push.
            animator.applyRootMotion = false;
        }

        // The cache reads sharedMaterial colours, which property blocks don't change, so the tint
        // applied next doesn't end up in originalRendererColors.
        CacheHitFlashRenderers();
        ApplyModifierTint();
    }

    private void SetupVfx()
    {
        if ((activeModifiers & Modifier.Speed) != 0)
            speedVfxInstance = SpawnVfx(speedVfxPrefab);

        if ((activeModifiers & Modifier.Damage) != 0)
            damageVfxInstance = SpawnVfx(damageVfxPrefab);

        if ((activeModifiers & Modifier.Health) != 0)
            healthVfxInstance = SpawnVfx(healthVfxPrefab);
    }

    private GameObject SpawnVfx(GameObject prefab)
    {
        // A null prefab yields a null instance, which DestroyVfxInstance later skips.
        if (prefab == null) return null;
        GameObject instance       = Instantiate(prefab, transform);
        instance.transform.localPosition = Vector3.zero;
        // Shrinks the prefab's own scale to a fifth under the zombie.
        instance.transform.localScale *= 0.2f;
        return instance;
    }

    private void ApplyModifierTint()
    {
        if (spawnedModel == null) return;

        // Tints multiply channel by channel. Speed plus Damage gives (0.25,0.65,1) × (1,0.35,0.2)
        // = (0.25,0.2275,0.2).
        Color tint   = Color.white;
        bool  hasTint = false;

        if ((activeModifiers & Modifier.Speed)  != 0) { tint *= new Color(0.25f, 0.65f, 1.0f); hasTint = true; }
        if ((activeModifiers & Modifier.Damage) != 0) { tint *= new Color(1.0f, 0.35f, 0.2f);  hasTint = true; }
        if ((activeModifiers & Modifier.Health) != 0) { tint *= new Color(0.35f, 1f, 0.35f);   hasTint = true; }

        if (!hasTint) return;

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        foreach (Renderer r in spawnedModel.GetComponentsInChildren<Renderer>(true))
        {
            if (r == null) continue;
            Material material = r.sharedMaterial;
            if (material == null) continue;

            // The block is cleared per renderer, so a property set for one material never leaks to
            // another; SetPropertyBlock replaces any block the renderer had, including a flash.
            block.Clear();
            if (material.HasProperty("_BaseColor"))       block.SetColor("_BaseColor", tint);
            else if (material.HasProperty("_Color"))       block.SetColor("_Color", tint);
            r.SetPropertyBlock(block);
        }
    }

    private void DestroyVfxInstance(ref GameObject instance)
    {
        if (instance != null)
        {
            // Particle systems are stopped and cleared before Destroy, so no particles stay
            // visible in the remainder of the frame.
            foreach (var ps in instance.GetComponentsInChildren<ParticleSystem>(true))
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            Destroy(instance);
            instance = null;
        }
    }

    // ------------------------------------------------------------------ hit

    public bool TakeHit(int damage = 1)
    {
        if (isDead) return false;

        // Only positive damage flashes, but any value is subtracted, so a negative amount raises
        // health.
        if (damage > 0) TriggerHitFlash();

        currentHealth -= damage;
        if (currentHealth <= 0)
        {
            // isDead is set before the coroutine starts, so further hits during the fall return
            // false and deal nothing.
            isDead = true;
            AudioManager.PlayAt(AudioManager.SFX.ZombieDeath, transform.position, 0.3f, 0.1f);
            StartCoroutine(DeathRoutine(false));
            return true;
        }
        return false;
    }

    private const float HeadshotDamageMultiplier = 1.5f;
    public bool TakeHeadshot(int baseDamage)
    {
        if (isDead) return false;

        // Rounded up: a base of 1 deals 2, and a base of 3 deals ceil(4.5) = 5.
        int headshotDamage = Mathf.CeilToInt(baseDamage * HeadshotDamageMultiplier);
        if (headshotDamage > 0) TriggerHitFlash();

        currentHealth -= headshotDamage;
        // Shown on every headshot, lethal or not, above the body root.
        SpawnHeadshotText();

        if (currentHealth <= 0)
        {
            isDead = true;
            AudioManager.PlayAt(AudioManager.SFX.ZombieDeath, transform.position, 0.3f, 0.1f);
            StartCoroutine(DeathRoutine(true));
            return true;
        }
        return false;
    }

    private void SpawnHeadshotText()
    {
        GameObject textObj = new GameObject("HeadshotText");
        textObj.transform.position = transform.position + Vector3.up * 2.5f;
        
        Canvas canvas = textObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 100;
     
        // A Canvas needs a RectTransform, so adding one swaps the Transform and this lookup finds
        // it.
        RectTransform rect = textObj.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(2f, 0.5f);
        rect.localScale = Vector3.one * 0.02f;

        GameObject labelObj = new GameObject("Label");
        labelObj.transform.SetParent(textObj.transform, false);
        TMPro.TextMeshProUGUI tmp = labelObj.AddComponent<TMPro.TextMeshProUGUI>();
        tmp.text = "HEADSHOT!";
        tmp.fontSize = 36f;
        tmp.color = new Color(1f, 0.15f, 0.1f, 1f);
        tmp.fontStyle = TMPro.FontStyles.Bold;
        tmp.alignment = TMPro.TextAlignmentOptions.Center;
        tmp.enableWordWrapping = false;

        // Fill rect
        RectTransform labelRect = labelObj.GetComponent<RectTransform>();
        // Zero anchors-to-full and zero offsets stretch the label over the whole 2 × 0.5 canvas
        // rect.
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = Vector2.zero;
        labelRect.offsetMax = Vector2.zero;

        // Add animator component
        textObj.AddComponent<HeadshotTextAnimator>();
        // Destroyed after 1.5 s whatever HeadshotTextAnimator does.
        Destroy(textObj, 1.5f); // safety cleanup after 1.5 seconds
    }

    /// <summary>
    /// isDead is already true, so Update and FixedUpdate leave the body to physics for the whole
    /// routine.
    /// </summary>
    private IEnumerator DeathRoutine(bool wasHeadshot)
    {
        // 1. Disable collider so player can walk through body
        hitboxCollider.enabled = false;
        if (headHitboxObj != null)
        {
            SphereCollider sc = headHitboxObj.GetComponent<SphereCollider>();
            if (sc != null) sc.enabled = false;
        }

        // 2. Disable animator so the body stops animating
        if (spawnedModel != null)
        {
            Animator anim = spawnedModel.GetComponentInChildren<Animator>();
            if (anim != null) anim.enabled = false;
        }

        // 3. Topple the body
        if (wasHeadshot)
        {
            SpawnHeadExplosion();
        }

        if (rb != null)
        {
            // Releases the rotation freeze so the torque can tip the body over; OnEnable restores
            // the freeze on reuse.
            rb.constraints = RigidbodyConstraints.None;
            rb.linearVelocity = Vector3.zero;
            rb.AddTorque(Random.onUnitSphere * 2f, ForceMode.Impulse);
        }

        // 4. Let the body fall
        yield return new WaitForSeconds(3f);

        // 5. Blood explosion and pool return
        GameObject vfxPrefab = Resources.Load<GameObject>("BloodExplosion");
        if (vfxPrefab != null)
        {
            GameObject blood = Instantiate(vfxPrefab, transform.position + Vector3.up * 0.5f, Quaternion.identity);
            Destroy(blood, 2f);
        }

        ReturnToPool();
    }

    private void SpawnHeadExplosion()
    {
        float modelScale = enemyData != null ? enemyData.modelScale : 1f;
        if ((activeModifiers & Modifier.Health) != 0)
            modelScale += HealthModifierScaleBonus;
        // Uses the same modified scale as SetupHeadHitbox, so the burst starts at the head
        // sphere's height.
        Vector3 headPos = transform.position + Vector3.up * 1.8f * modelScale;
        
        // Create a dark red pixel texture
        Texture2D bloodTex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        Color darkRed = new Color(0.7f, 0.04f, 0.02f, 1f);
        for (int px = 0; px < 4; px++)
            for (int py = 0; py < 4; py++)
                bloodTex.SetPixel(px, py, darkRed);
        bloodTex.Apply();
       
        // Build material
        Material bloodMat = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit"));
        bloodMat.SetTexture("_BaseMap", bloodTex);
        bloodMat.SetColor("_BaseColor", darkRed);
        bloodMat.SetFloat("_Surface", 1f); // Transparent
        bloodMat.SetFloat("_Blend", 0f);    // Alpha blend
        bloodMat.SetInt("_SrcBlend", 5);    // UnityEngine.Rendering.BlendMode.SrcAlpha
        bloodMat.SetInt("_DstBlend", 10);   // UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha
        bloodMat.SetInt("_ZWrite", 0);
        bloodMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        bloodMat.renderQueue = 3000;      // UnityEngine.Rendering.RenderQueue.Transparent

        GameObject bloodObj = new GameObject("HeadExplosionVFX");
        bloodObj.transform.position = headPos;
        ParticleSystem ps = bloodObj.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.duration = 0.2f;
        main.loop = false;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.8f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(3f, 8f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.2f);
        main.startColor = new ParticleSystem.MinMaxGradient(
            new Color(0.7f, 0.02f, 0f, 1f),
            new Color(0.9f, 0.08f, 0.03f, 1f)
        );
        main.gravityModifier = 1.5f;

        var emission = ps.emission;
        // No continuous emission: a single burst of 40 particles at time 0.
        emission.rateOverTime = 0;
        emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 40) });

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.15f;

        var colorOverLifetime = ps.colorOverLifetime;
        colorOverLifetime.enabled = true;
        Gradient grad = new Gradient();
        // Colour darkens and alpha falls from 1 to 0 over each particle's life.
        grad.SetKeys(
            new GradientColorKey[] { new GradientColorKey(new Color(0.8f, 0.03f, 0.01f), 0f), new GradientColorKey(new Color(0.4f, 0.01f, 0f), 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) }
        );
        colorOverLifetime.color = grad;

        var psRenderer = ps.GetComponent<ParticleSystemRenderer>();
        psRenderer.material = bloodMat;
        
        // 2 s is longer than the 0.2 s duration plus the 0.8 s longest particle life.
        Destroy(bloodObj, 2f);
        Destroy(bloodMat, 2f);
        Destroy(bloodTex, 2f);

        // Also spawn a small blood explosion at head
        GameObject vfxPrefab = Resources.Load<GameObject>("BloodExplosion");
        if (vfxPrefab != null)
        {
            GameObject blood = Instantiate(vfxPrefab, headPos, Quaternion.identity);
            blood.transform.localScale *= 0.8f;
            Destroy(blood, 2f);
        }
    }

    // ------------------------------------------------------------------ hit feedback

    private void CacheHitFlashRenderers()
    {
        if (spawnedModel == null) return;

        // Includes inactive renderers, so parts hidden at spawn still flash when later shown.
        cachedRenderers = spawnedModel.GetComponentsInChildren<Renderer>(true);
        if (cachedRenderers == null || cachedRenderers.Length == 0)
        {
            originalRendererColors = null;
            colorPropertyType      = null;
            return;
        }

        originalRendererColors = new Color[cachedRenderers.Length];
        colorPropertyType      = new int[cachedRenderers.Length];
        for (int i = 0; i < cachedRenderers.Length; i++)
        {
            Renderer r = cachedRenderers[i];
            // Null slots are kept as type 0, so the flash loops stay index-aligned and write an
            // empty block there.
            if (r == null) { originalRendererColors[i] = Color.white; colorPropertyType[i] = 0; continue; }

            Material m = r.sharedMaterial;
            if (m != null && m.HasProperty("_BaseColor"))  { originalRendererColors[i] = m.GetColor("_BaseColor"); colorPropertyType[i] = 1; }
            else if (m != null && m.HasProperty("_Color")) { originalRendererColors[i] = m.GetColor("_Color");     colorPropertyType[i] = 2; }
            else                                            { originalRendererColors[i] = Color.white;             colorPropertyType[i] = 0; }
        }

        // One block is shared by SetRenderersColor and RestoreRenderersColor and is cleared before
        // each use.
        if (hitFlashBlock == null) hitFlashBlock = new MaterialPropertyBlock();
    }

    private void TriggerHitFlash()
    {
        if (cachedRenderers == null || cachedRenderers.Length == 0) return;
        // Restarting the timer means rapid hits keep the model red until hitFlashDuration after
        // the last one.
        if (hitFlashCoroutine != null) StopCoroutine(hitFlashCoroutine);
        SetRenderersColor(hitFlashColor);
        hitFlashCoroutine = StartCoroutine(HitFlashRoutine());
    }

    private void SetRenderersColor(Color c)
    {
        if (cachedRenderers == null) return;
        for (int i = 0; i < cachedRenderers.Length; i++)
        {
            Renderer r = cachedRenderers[i];
            if (r == null) continue;
            hitFlashBlock.Clear();
            if (colorPropertyType != null && i < colorPropertyType.Length)
            {
                if (colorPropertyType[i] == 1) hitFlashBlock.SetColor("_BaseColor", c);
                else if (colorPropertyType[i] == 2) hitFlashBlock.SetColor("_Color", c);
            }
            // For type 0 the block is empty, which clears that renderer's overrides, including the
            // modifier tint.
            r.SetPropertyBlock(hitFlashBlock);
        }
    }

    private void RestoreRenderersColor()
    {
        if (cachedRenderers == null || originalRendererColors == null) return;
        for (int i = 0; i < cachedRenderers.Length; i++)
        {
            Renderer r = cachedRenderers[i];
            if (r == null) continue;
            hitFlashBlock.Clear();
            if (colorPropertyType != null && i < colorPropertyType.Length)
            {
                // Writes the material's own colour back through the block; ApplyModifierTint runs
                // after this to put the tint back.
                if (colorPropertyType[i] == 1) hitFlashBlock.SetColor("_BaseColor", originalRendererColors[i]);
                else if (colorPropertyType[i] == 2) hitFlashBlock.SetColor("_Color", originalRendererColors[i]);
            }
            r.SetPropertyBlock(hitFlashBlock);
        }
    }

    private IEnumerator HitFlashRoutine()
    {
        yield return new WaitForSeconds(hitFlashDuration);
        RestoreRenderersColor();
        // With no modifiers ApplyModifierTint returns early, so the restored originals remain.
        ApplyModifierTint();
        hitFlashCoroutine = null;
    }

    public void PlayDeathEffect() { }

    // ------------------------------------------------------------------ reach / despawn

    private void OnReachedPlayer()
    {
        // hasDealtDamageThisActivation stops a second hit before the despawn; a null player makes
        // this do nothing.
        if (hasDealtDamageThisActivation || playerTransform == null) return;

        Vector3 delta = playerTransform.position - transform.position;
        float yDiff = Mathf.Abs(delta.y);
        delta.y = 0f;
        // The bounds here are inclusive, while Update's test is strict, so anything that passed
        // Update passes this too.
        if (delta.sqrMagnitude > ReachDistanceSq || yDiff > ReachMaxYDiff) return;

        // Without runData no damage is dealt, but the zombie still despawns below.
        if (runData != null)
        {
            hasDealtDamageThisActivation = true;
            runData.TakeDamage(damageToPlayer);
            AudioManager.Play(AudioManager.SFX.Hurt, 0.9f, 0.1f);
            // Game over is raised when health hits zero or below; a missing GameManager instance
            // skips it.
            if (runData.playerHealth <= 0)
                GameManager.Instance?.OnGameOver();
        }

        ReturnToPool();
    }

    private void ReturnToPool()
    {
        // If no pool is found, the object is only deactivated; either way OnDisable destroys the
        // model, head hitbox and VFX.
        ObjectPooler pool = ObjectPooler.GetPool(EnemyPoolTag);
        if (pool != null)
            pool.ReturnToPool(gameObject);
        else
            gameObject.SetActive(false);
    }
}
