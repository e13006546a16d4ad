using UnityEngine;

/// <summary>
/// Drop item left by defeated enemies. Sits on the ground until the player walks
/// through its trigger, then adds currency to RunData and self-destructs.
/// Despawns on its own after a fixed lifetime.
/// </summary>
public class CurrencyPickup : MonoBehaviour
{
    // ---- Reward ------------------------------------------------------------
    [Header("Reward")]
    [Tooltip("How much currency is added to RunData when picked up.")]
    [SerializeField] private int currencyAmount = 10;
    // -----------------------------------------------------------------------

    [Header("Data")]
    [SerializeField] private RunData runData;

    private float lifetime;
    private Rigidbody rb;
    // Destroy waits for the frame's end, so a second player collider in the same step is ignored.
    private bool consumed;
    private const float Lifetime = 15f;
    private const float RotateSpeed = 90f;

    // Ground snap raycast settings. Tune in Inspector.
    [Header("Ground Snap")]
    [SerializeField] private float snapRaycastMaxDistance = 50f;
    [SerializeField] private float snapRaycastStartOffset = 1f;
    [SerializeField] private float snapYOffset = 0.4f;
    [SerializeField] private LayerMask groundMask = ~0;

    private void OnEnable()
    {
        // Reset here rather than in Awake, so a re-enabled object gets a fresh 15 s.
        lifetime = Lifetime;
        rb = GetComponent<Rigidbody>();
        // Trigger callbacks need a Rigidbody on at least one side of the contact.
        if (rb == null) rb = gameObject.AddComponent<Rigidbody>();

        // Hit Detection: Rigidbody + trigger collider, gravity ON so the drop
        // settles on the ground. Freeze X/Z rotation so it does not roll.
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        var col = GetComponent<Collider>();
        if (col != null) col.isTrigger = true;
        else { var newCol = gameObject.AddComponent<SphereCollider>(); newCol.radius = 0.65f; newCol.isTrigger = true; }

        // An Inspector-assigned RunData wins. GameManager is only a fallback.
        if (runData == null && GameManager.Instance != null) runData = GameManager.Instance.GetRunData();

        SnapToGround();
    }

    /// <summary>
    /// Casts a downward ray and places the currency on top of whatever it hits,
    /// then freezes the Rigidbody. If nothing is hit, the item keeps falling
    /// under gravity.
    /// </summary>
    private void SnapToGround()
    {
        if (rb == null) return;

        // Ray starts slightly above expected drop point so it never starts inside the surface.
        if (Physics.Raycast(transform.position + Vector3.up * snapRaycastStartOffset, Vector3.down,
                out RaycastHit hit, snapRaycastMaxDistance, groundMask, QueryTriggerInteraction.Ignore))
        {
            Vector3 pos = transform.position;
            // For example, ground hit at y = 2 gives a pickup resting at y = 2.4.
            pos.y = hit.point.y + snapYOffset;
            transform.position = pos;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // The snap runs once per enable. Kinematic with no gravity holds the snapped height
            // afterwards.
            rb.useGravity = false;
            rb.isKinematic = true;
        }
    }

    // Self-despawn keeps the scene clean.
    void Update()
    {
        lifetime -= Time.deltaTime;
        if (lifetime <= 0f) { Destroy(gameObject); return; }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The tag, or a PlayerController on the collider or a parent, counts as the player, so
        // child colliders of the player also collect.
        bool hit = other.CompareTag("Player") || other.GetComponentInParent<PlayerController>() != null || other.GetComponent<PlayerController>() != null;
        if (!hit || consumed) return;
        consumed = true;
        // With no RunData the pickup is still consumed and still plays its sound, but adds
        // nothing.
        runData?.AddCurrency(currencyAmount);
        AudioManager.Play(AudioManager.SFX.Pickup, 0.8f, 0f);
        Destroy(gameObject);
    }
}
