using UnityEngine;

/// <summary>
/// Lightweight boss spike projectile. Simple straight line along the ground,
/// self-destructs after a fixed timer, and deals damage through the given RunData
/// when it comes close enough to the player.
/// </summary>
public class BossSpike : MonoBehaviour
{
    // Configuration -----------------------------------------------------------
    [SerializeField] private float speed = 12f;
    [SerializeField] private float lifetime = 3f;
    [SerializeField] private float hitRadius = 1.2f;
    [SerializeField] private float hitHeight = 1.2f;
    // ------------------------------------------------------------------------

    private Vector3 direction;
    private int damage;
    private RunData runData;
    private float timeRemaining;
    private bool hasHit;
    private Material runtimeMaterial;

    /// <summary>Configure and start drifting along the given direction.</summary>
    public void Launch(Vector3 dir, int dmg, RunData data)
    {
        direction = dir.normalized;
        // y is cleared after normalizing, so ground speed is speed times the horizontal length of
        // dir. Only a flat dir gives full speed, and a vertical dir gives none.
        direction.y = 0f;
        damage = dmg;
        runData = data;
        timeRemaining = lifetime;
        hasHit = false;
        transform.forward = direction;
        // A visual is built only when the prefab has no Renderer. Its collider is removed because
        // hits are found by distance, not by physics.
        if (GetComponentInChildren<Renderer>() == null)
        {
            var prim = GameObject.CreatePrimitive(PrimitiveType.Cube);
            prim.transform.SetParent(transform, false);
            prim.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            prim.transform.localScale = new Vector3(0.6f, 1.2f, 0.6f);
            prim.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
            var col = prim.GetComponent<Collider>();
            if (col != null) Destroy(col);
            var r = prim.GetComponent<Renderer>();
            if (r != null)
            {
                var m = runtimeMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
                m.color = new Color(0.3f, 0.2f, 0.15f);
                r.sharedMaterial = m;
            }
        }
    }

    void Update()
    {
        if (hasHit) return;
        transform.position += direction * speed * Time.deltaTime;

        // Ground follow: sample active terrain height so the spike stays on the
        // ground when terrain is active (spike has no Rigidbody — distance-check
        // collision below handles the hit).
        if (Terrain.activeTerrain != null)
        {
            Vector3 pos = transform.position;
            // SampleHeight is relative to the terrain's origin, so the terrain's world Y is added.
            pos.y = Terrain.activeTerrain.SampleHeight(pos) + Terrain.activeTerrain.transform.position.y;
            transform.position = pos;
        }

        var playerGo = GameObject.FindGameObjectWithTag("Player");
        if (playerGo != null)
        {
            Vector3 to = playerGo.transform.position - transform.position;
            // The hit volume is an upright cylinder of radius hitRadius, from 0.5 below the spike
            // to hitHeight above it.
            float horizontalDistance = new Vector2(to.x, to.z).magnitude;
            float dy = to.y;
            if (horizontalDistance < hitRadius && dy < hitHeight && dy > -0.5f)
            {
                // This freezes movement and blocks repeat damage during the 0.2 s before
                // destruction.
                hasHit = true;
                if (runData != null)
                {
                    runData.TakeDamage(damage);
                    AudioManager.Play(AudioManager.SFX.Hurt, 0.9f, 0f);
                    if (runData.playerHealth <= 0)
                        GameManager.Instance?.OnGameOver();
                }
                Destroy(gameObject, 0.2f);
                return;
            }
        }
        timeRemaining -= Time.deltaTime;
        if (timeRemaining <= 0f) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // The material made for a prefab without a Renderer is the spike's own.
        if (runtimeMaterial != null) Destroy(runtimeMaterial);
    }
}
