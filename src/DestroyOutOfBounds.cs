using UnityEngine;

/// <summary>
/// Despawns this projectile once it drifts outside a safe Z range by returning it
/// to its pool, or deactivating it when no pool exists.
/// </summary>
public class DestroyOutOfBounds : MonoBehaviour
{
    [Tooltip("Must match the ObjectPooler.poolTag this object belongs to.")]
    [SerializeField] private string poolTag = "Projectile";

    private const float TopBound = 30f;
    private const float LowerBound = -10f;

    void Update()
    {
        // Only Z is bounded. X and Y can grow without limit.
        if (transform.position.z > TopBound || transform.position.z < LowerBound)
            ReturnToPool();
    }

    /// <summary>Return via ObjectPooler if the projectile's pool exists, otherwise deactivate directly.</summary>
    private void ReturnToPool()
    {
        ObjectPooler pool = ObjectPooler.GetPool(poolTag);

        if (pool != null)
            pool.ReturnToPool(gameObject);
        else
            gameObject.SetActive(false);
    }
}
