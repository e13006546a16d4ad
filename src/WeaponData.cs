/*
 * Stores one weapon's settings as an asset created from the "Game/Weapon Data" menu: model and
 * projectile prefabs, shot timing, projectiles per trigger pull and their spread, magazine and
 * reload values, the projectile pool tag, and offsets for placing the model on its mount. It holds
 * data only and has no behavior of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponData", menuName = "Game/Weapon Data")]
public class WeaponData : ScriptableObject
{
    [Header("Visual")]
    [Tooltip("The weapon model prefab (from LowPolyWeapons_LITE) parented to the weapon mount.")]
    public GameObject modelPrefab;

    [Tooltip("The projectile prefab fired by this weapon (from LowPolyWeapons_LITE BulletLite variants).")]
    public GameObject projectilePrefab;

    [Header("Identity")]
    public string weaponName = "Pistol";

    [Header("Stats")]
    [Tooltip("Seconds between shots. Lower = faster.")]
    public float fireRate = 0.25f;

    [Tooltip("Projectiles launched per trigger pull. >1 creates a spread.")]
    public int projectilesPerShot = 1;

    [Tooltip("Horizontal spread angle in degrees for multi-shot weapons.")]
    public float spreadAngle = 10f;

    [Tooltip("Impulse force applied to each projectile.")]
    public float projectileForce = 40f;

    [Header("Ammo")]
    [Tooltip("How many rounds fit in one magazine.")]
    public int magazineSize = 12;

    [Tooltip("Seconds to reload a full magazine.")]
    public float reloadTime = 1.5f;

    [Header("Pool")]
    [Tooltip("Pool tag used to retrieve projectiles. Must match an ObjectPooler in the scene.")]
    public string projectilePoolTag = "Projectile";

    [Header("Mount Transform Overrides")]
    [Tooltip("Local rotation offset when mounted on the weapon mount.")]
    public Vector3 mountRotationOffset = new Vector3(0f, 90f, 0f);

    [Tooltip("Local position offset when mounted on the weapon mount.")]
    public Vector3 mountPositionOffset = Vector3.zero;

    [Tooltip("Local scale applied when mounted.")]
    public Vector3 mountScale = Vector3.one;
}
