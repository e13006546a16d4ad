/*
 * Heals the player when touched, if health is below max. When enabled it sets up a gravity-driven
 * Rigidbody and a trigger collider, then snaps down to the ground. It is destroyed after 15
 * seconds, or on pickup, where it clamps the heal, raises onHealthChanged and plays a sound.
 */
using UnityEngine;

/// <summary>
/// Health pickup dropped randomly by enemies when player health is not full.
/// Destroyed on contact with the "Player" tag or a PlayerController. Restores 1 heart (clamped to max).
/// </summary>
public class HealthPickup : MonoBehaviour
{
    private const float Lifetime = 15f;
    private const float RotateSpeed = 60f;

    [Header("Data")]
    [SerializeField] private RunData runData;

    [Header("Reward")]
    [SerializeField] private int healAmount = 1;

    [Header("Ground Snap")]
    [SerializeField] private float snapRaycastMaxDistance = 50f;
    [SerializeField] private float snapRaycastStartOffset = 1f;
    [SerializeField] private float snapYOffset = 0.4f;
    [SerializeField] private LayerMask groundMask = ~0;

    private float lifetime;
    private Rigidbody rb;
    // Destroy waits for the frame's end, so a second player collider in the same step is ignored.
    private bool consumed;

    private void OnEnable()
    {
        // The countdown restarts each time the object is enabled.
        lifetime = Lifetime;
        rb = GetComponent<Rigidbody>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody>();
        rb.useGravity = true;
        rb.isKinematic = false;
        // Only X and Z rotation are frozen, so the pickup can still turn around Y.
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        var col = GetComponent<Collider>();
        if (col != null)
        {
            col.isTrigger = true;
        }
        else
        {
            var sc = gameObject.AddComponent<SphereCollider>();
            sc.radius = 0.65f;
            sc.isTrigger = true;
        }

        // If no RunData is set or found here, OnTriggerEnter ignores every contact.
        if (runData == null && GameManager.Instance != null)
        {
            runData = GameManager.Instance.GetRunData();
        }

        // Snap to ground so the pickup never floats midair due to physics jitter
        SnapToGround();
    }

    private void SnapToGround()
    {
        if (rb == null) return;
        Vector3 castOrigin = transform.position + Vector3.up * snapRaycastStartOffset;
        // The ray starts snapRaycastStartOffset above the pickup so it still hits ground the
        // pickup has sunk slightly into. If nothing is hit, the body stays dynamic and falls under
        // gravity.
        if (Physics.Raycast(castOrigin, Vector3.down, out RaycastHit hit, snapRaycastMaxDistance, groundMask, QueryTriggerInteraction.Ignore))
        {
            Vector3 pos = transform.position;
            pos.y = hit.point.y + snapYOffset;
            transform.position = pos;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.useGravity = false;
            rb.isKinematic = true;
        }
    }

    private void Update()
    {
        lifetime -= Time.deltaTime;
        if (lifetime <= 0f)
        {
            Destroy(gameObject);
            return;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (runData == null) return;
        // A collider counts as the player if it has the tag, or if it or a parent has a
        // PlayerController.
        bool isPlayer = other.CompareTag("Player")
            || other.GetComponentInParent<PlayerController>() != null
            || other.GetComponent<PlayerController>() != null;
        if (!isPlayer || consumed) return;
        // At full health the pickup is left in place, so it can still be collected later within
        // its lifetime.
        if (runData.playerHealth >= runData.playerMaxHealth) return;
        consumed = true;

        // With health 2, max 3 and healAmount 2, health becomes 3, not 4.
        runData.playerHealth = Mathf.Min(runData.playerHealth + healAmount, runData.playerMaxHealth);
        runData.onHealthChanged?.Invoke();
        AudioManager.Play(AudioManager.SFX.Pickup, 0.8f, 0f);
        Destroy(gameObject);
    }
}
