using UnityEngine;

/// <summary>
/// Attach to the floor; trigger sensor returns balls to the pool and notifies the manager.
/// Floor collider must have <c>Is Trigger</c> on, and the ball needs a <c>Rigidbody</c> (not kinematic).
/// </summary>
public class PlinkoBallReturn : MonoBehaviour
{
    /// <summary>
    /// Must equal the pool tag and the GameObject tag used by PlinkoManager, since both the filter
    /// and the pool lookup use it.
    /// </summary>
    private const string BallPoolTag = "PlinkoBall";

    [SerializeField] private PlinkoManager plinkoManager;

    private void OnTriggerEnter(Collider other)
    {
        // Ignores everything that is not a plinko ball, so other triggers or debris never count as
        // a landing.
        if (!other.CompareTag(BallPoolTag))
        {
            return;
        }

        ObjectPooler plinkoPool = ObjectPooler.GetPool(BallPoolTag);
        if (plinkoPool != null)
        {
            plinkoPool.ReturnToPool(other.gameObject);
        }
        else
        {
            // Without a pool the ball is just hidden so it cannot land twice.
            other.gameObject.SetActive(false);
        }

        // Reported after the ball is removed. With no manager assigned, landings go uncounted and
        // the phase never ends on its own.
        plinkoManager?.OnBallLanded();
    }
}
