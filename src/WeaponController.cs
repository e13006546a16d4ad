using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the weapon mount under the player's camera. Holds the run's weapons, shows the
/// equipped one's model, fires it (gun: one round, a hit ray for heads and bosses, then a pooled
/// projectile; knife: a short melee ray, no ammo) and plays the reload dip.
/// PlayerController decides when to fire, reload and switch.
/// </summary>
public class WeaponController : MonoBehaviour
{
    /// <summary>
    /// What one trigger pull fires: how many pellets, and the full cone angle in degrees they
    /// spread over.
    /// </summary>
    public struct ShotPattern
    {
        public int pellets;
        public float spread;
    }

    // Answered when no weapon is equipped; the same values PlayerController falls back to.
    private const float DefaultFireRate = 0.25f;
    private const float DefaultReloadTime = 1.5f;
    private const int DefaultMagazineSize = 12;

    [Header("Data")]
    [SerializeField] private RunData runData;

    [Header("Weapons")]
    [Tooltip("Indexed as the run indexes weapons (0 Pistol, 3 AK-47, 4 Knife); unused slots stay empty.")]
    [SerializeField] private WeaponData[] weapons;

    [Header("Firing")]
    [Tooltip("Reach of the hit ray a gun casts for headshots and boss hits.")]
    [SerializeField] private float gunRange = 200f;
    [Tooltip("Reach of a knife swing.")]
    [SerializeField] private float knifeRange = 2.5f;
    [Tooltip("How far ahead of the mount, along the shot, a projectile appears.")]
    [SerializeField] private float muzzleOffset = 0.5f;

    [Header("Reload Animation")]
    [Tooltip("How far the mount dips during a reload.")]
    [SerializeField] private float reloadDipDepth = 0.15f;

    private int equippedIndex = -1;
    private WeaponData equipped;
    private GameObject currentModel;
    private Camera parentCamera;
    private Coroutine reloadRoutine;
    private Vector3 reloadStartPosition;

    private void Awake()
    {
        // The mount sits under the player's camera; shots are aimed from that camera.
        parentCamera = GetComponentInParent<Camera>();
    }

    private void Start()
    {
        int index = runData != null ? runData.equippedWeaponIndex : 0;
        if (!IsUsable(index))
            index = FirstUsableIndex();
        Equip(index);
    }

    // === SWITCHING ===

    /// <summary>Equips the next unlocked weapon, wrapping around.</summary>
    public void EquipNext()
    {
        StepEquipped(1);
    }

    /// <summary>Equips the previous unlocked weapon, wrapping around.</summary>
    public void EquipPrevious()
    {
        StepEquipped(-1);
    }

    /// <summary>True when an unlocked weapon has this weaponName.</summary>
    public bool HasWeaponNamed(string weaponName)
    {
        return FindUnlockedIndex(weaponName) >= 0;
    }

    /// <summary>
    /// Equips the unlocked weapon with this weaponName; false when there is none. Asking for the
    /// weapon already in hand keeps it as it is.
    /// </summary>
    public bool TryEquipWeaponNamed(string weaponName)
    {
        int index = FindUnlockedIndex(weaponName);
        if (index < 0) return false;
        Equip(index);
        return true;
    }

    // === STATS ===

    public float GetFireRate()
    {
        return equipped != null ? equipped.fireRate : DefaultFireRate;
    }

    public float GetReloadTime()
    {
        return equipped != null ? equipped.reloadTime : DefaultReloadTime;
    }

    public int GetMagazineSize()
    {
        return equipped != null ? equipped.magazineSize : DefaultMagazineSize;
    }

    public ShotPattern GetShotPattern()
    {
        ShotPattern pattern;
        pattern.pellets = equipped != null ? equipped.projectilesPerShot : 1;
        pattern.spread = equipped != null ? equipped.spreadAngle : 0f;
        return pattern;
    }

    // === FIRING ===

    /// <summary>
    /// Fires one shot of the equipped weapon along direction. A gun spends a round and returns
    /// false when the magazine is empty; the knife swings without ammo.
    /// </summary>
    public bool FireShot(Vector3 direction)
    {
        if (equipped == null) return false;

        // The knife is the weapon that fires nothing.
        if (equipped.projectilePrefab == null)
        {
            AudioManager.Play(AudioManager.SFX.KnifeSwipe);
            CastHitRay(direction, knifeRange, true);
            return true;
        }

        if (runData == null || !runData.ConsumeAmmo()) return false;
        AudioManager.Play(AudioManager.SFX.Gunshot);

        // A projectile only ever lands a plain body hit on an enemy (DetectCollisions), so the
        // ray deals headshots and boss hits itself.
        if (CastHitRay(direction, gunRange, false)) return true;

        LaunchProjectile(direction);
        return true;
    }

    /// <summary>
    /// Casts from the player's camera, triggers included so head hitboxes register. Returns true
    /// when the ray dealt the hit: a headshot, a boss, or (melee only) an enemy's body.
    /// </summary>
    private bool CastHitRay(Vector3 direction, float range, bool melee)
    {
        Camera cam = parentCamera != null ? parentCamera : Camera.main;
        Vector3 origin = cam != null ? cam.transform.position : transform.position;

        if (!Physics.Raycast(origin, direction, out RaycastHit hit, range, ~0, QueryTriggerInteraction.Collide))
            return false;

        // Damage is at least 1 even if the stored damage is zero or negative.
        int damage = runData != null ? Mathf.Max(1, runData.playerDamage) : 1;

        HeadshotMarker marker = hit.collider.GetComponent<HeadshotMarker>();
        if (marker != null && marker.owner != null)
        {
            if (marker.owner.TakeHeadshot(damage))
                ReportKill(hit.point);
            return true;
        }

        // Boss parts are children of the boss, so the search goes up the hierarchy. The boss pays
        // its own kill rewards.
        BossController boss = hit.collider.GetComponentInParent<BossController>();
        if (boss != null)
        {
            boss.TakeHit(damage);
            return true;
        }

        // A gun leaves body hits to its projectile; the knife has none, so it cuts the body here.
        if (melee)
        {
            EnemyController enemy = hit.collider.GetComponentInParent<EnemyController>();
            if (enemy != null)
            {
                if (enemy.TakeHit(damage))
                    ReportKill(hit.point);
                return true;
            }
        }

        return false;
    }

    private void ReportKill(Vector3 point)
    {
        FindAnyObjectByType<EnemySpawner>()?.OnEnemyDefeated(runData, point);
    }

    /// <summary>
    /// Sends a pooled projectile from the muzzle; its DetectCollisions and DestroyOutOfBounds take
    /// over from there. An exhausted pool fires nothing, but the round is already spent.
    /// </summary>
    private void LaunchProjectile(Vector3 direction)
    {
        ObjectPooler pool = ObjectPooler.GetPool(equipped.projectilePoolTag);
        if (pool == null) return;

        GameObject projectile = pool.GetPooledObject();
        if (projectile == null) return;

        projectile.transform.position = transform.position + direction * muzzleOffset;
        projectile.transform.rotation = Quaternion.LookRotation(direction);
        projectile.transform.localScale = pool.objectToPool.transform.localScale * (runData != null ? runData.bulletSizeMultiplier : 1f);
        projectile.SetActive(true);

        Rigidbody rb = projectile.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // A reused projectile still carries the velocity of its last flight.
            rb.linearVelocity = Vector3.zero;
            rb.AddForce(direction * equipped.projectileForce, ForceMode.Impulse);
        }
    }

    // === RELOAD ANIMATION ===

    /// <summary>Plays the reload sound and dips the weapon down and back up over duration.</summary>
    public void PlayReloadAnimation(float duration)
    {
        AudioManager.Play(AudioManager.SFX.Reload);

        // A dip still running is put back first, so the new one starts from the rest position.
        if (reloadRoutine != null)
        {
            StopCoroutine(reloadRoutine);
            transform.localPosition = reloadStartPosition;
        }
        reloadRoutine = StartCoroutine(ReloadDip(duration));
    }

    private IEnumerator ReloadDip(float duration)
    {
        reloadStartPosition = transform.localPosition;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Half a sine wave: down to the full depth at the midpoint, back up at the end.
            float t = Mathf.Clamp01(elapsed / duration);
            transform.localPosition = reloadStartPosition + Vector3.down * (reloadDipDepth * Mathf.Sin(t * Mathf.PI));
            yield return null;
        }
        transform.localPosition = reloadStartPosition;
        reloadRoutine = null;
    }

    // === EQUIPPING ===

    private bool IsUsable(int index)
    {
        return weapons != null && index >= 0 && index < weapons.Length && weapons[index] != null;
    }

    /// <summary>
    /// The first unlocked weapon that has a slot, or without run data the first filled slot;
    /// -1 when there is none.
    /// </summary>
    private int FirstUsableIndex()
    {
        if (runData != null && runData.unlockedWeaponIndices != null)
        {
            foreach (int index in runData.unlockedWeaponIndices)
            {
                if (IsUsable(index)) return index;
            }
            return -1;
        }

        for (int i = 0; weapons != null && i < weapons.Length; i++)
        {
            if (weapons[i] != null) return i;
        }
        return -1;
    }

    private int FindUnlockedIndex(string weaponName)
    {
        if (runData == null || runData.unlockedWeaponIndices == null) return -1;
        foreach (int index in runData.unlockedWeaponIndices)
        {
            if (IsUsable(index) && weapons[index].weaponName == weaponName)
                return index;
        }
        return -1;
    }

    /// <summary>
    /// Steps through the unlocked weapons in the run's unlock order, skipping slots with no
    /// weapon.
    /// </summary>
    private void StepEquipped(int step)
    {
        if (runData == null || runData.unlockedWeaponIndices == null) return;
        List<int> unlocked = runData.unlockedWeaponIndices;
        int count = unlocked.Count;
        if (count == 0) return;

        int position = unlocked.IndexOf(equippedIndex);
        // A weapon in hand that is not in the list starts the walk from the matching end.
        if (position < 0)
            position = step > 0 ? -1 : count;

        for (int i = 1; i <= count; i++)
        {
            int candidate = unlocked[((position + step * i) % count + count) % count];
            if (IsUsable(candidate))
            {
                Equip(candidate);
                return;
            }
        }
    }

    /// <summary>
    /// Makes the weapon at index the equipped one, records it in the run and swaps the model on
    /// the mount.
    /// </summary>
    private void Equip(int index)
    {
        if (!IsUsable(index)) return;
        if (runData != null)
            runData.equippedWeaponIndex = index;
        // Re-equipping the weapon in hand (TryFire does it on every knife swing) keeps its model.
        if (index == equippedIndex) return;

        equippedIndex = index;
        equipped = weapons[index];

        if (currentModel != null)
            Destroy(currentModel);
        currentModel = null;

        if (equipped.modelPrefab != null)
        {
            currentModel = Instantiate(equipped.modelPrefab, transform);
            currentModel.transform.localPosition = equipped.mountPositionOffset;
            Vector3 euler = equipped.mountRotationOffset;
            currentModel.transform.localRotation = Quaternion.Euler(euler.x, euler.y, euler.z);
            currentModel.transform.localScale = equipped.mountScale;
        }
    }
}
