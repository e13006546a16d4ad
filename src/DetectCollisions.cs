using UnityEngine;

/// <summary>
/// Attached to a projectile. When it hits an enemy, applies a hit, hands defeated
/// enemies to EnemySpawner and their pool, and returns the projectile to its pool.
/// </summary>
public class DetectCollisions : MonoBehaviour
{
    private const string ProjectilePoolTag = "Projectile";
    private const string EnemyPoolTag = "Enemy";

    [SerializeField] private RunData runData;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(EnemyPoolTag))
            return;

        // Starts as defeated, so an Enemy-tagged object without EnemyController is removed on
        // first contact.
        bool defeated = true;

        if (other.TryGetComponent(out EnemyController enemy))
        {
            defeated = enemy.TakeHit(1);
        }

        if (defeated)
        {
            // The position is read before the enemy is pooled or deactivated.
            FindAnyObjectByType<EnemySpawner>()?.OnEnemyDefeated(runData, other.transform.position);
            ObjectPooler enemyPool = ObjectPooler.GetPool(EnemyPoolTag);

            if (enemyPool != null)
                enemyPool.ReturnToPool(other.gameObject);
            else
                other.gameObject.SetActive(false);
        }

        // The projectile is spent on every enemy contact, whether or not the enemy was defeated.
        ObjectPooler projectilePool = ObjectPooler.GetPool(ProjectilePoolTag);

        if (projectilePool != null)
            projectilePool.ReturnToPool(gameObject);
        else
            gameObject.SetActive(false);
    }
}
