using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates a fresh, randomly-populated 3D map each round from prop prefabs.
/// Two prop layers are produced:
///
///   1. Interior prop groups  — decorative details (rocks, grass) scattered throughout
///                              the open play area.
///   2. Border prop groups    — large trees/rocks placed directly at the map perimeter,
///                              forming a dense outer ring that hides the level boundary.
///
/// Attach this script to an empty GameObject in each gameplay scene.
/// </summary>
public class MapGenerator : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private RunData runData;

    [Header("Playable Area Bounds")]
    [Tooltip("Half-width of the playable area on the X axis.")]
    [SerializeField] private float xRange = 18f;
    [Tooltip("Near Z boundary of the playable area.")]
    [SerializeField] private float zMin = -18f;
    [Tooltip("Far Z boundary of the playable area.")]
    [SerializeField] private float zMax = 18f;
    [Tooltip("Minimum distance between any two interior props (prevents overlaps).")]
    [SerializeField] private float minSeparation = 2f;

    [Header("Interior Prop Groups")]
    [SerializeField] private PropGroup[] propGroups;

    [Header("Border / Perimeter Props")]
    [Tooltip("Dense wall of large trees/rocks placed around the map edge.")]
    [SerializeField] private BorderPropGroup[] borderGroups;

    [Header("Surface Placement")]
    [Tooltip("If assigned, terrain height is sampled directly for accurate Y placement.")]
    [SerializeField] private Terrain terrain;
    [SerializeField] private LayerMask surfaceMask = ~0;
    [Tooltip("World-space Y from which the surface raycast starts.")]
    [SerializeField] private float raycastStartHeight = 60f;
    [SerializeField] private float raycastMaxDistance = 120f;

    private readonly List<GameObject> spawnedProps = new List<GameObject>();

    // ------------------------------------------------------------------
    // Unity lifecycle
    // ------------------------------------------------------------------

    private void Start()
    {
        // Enforce a minimum play area when the inspector bounds are too small.
        if (xRange < 20f) xRange = 36f;
        if (zMax - zMin < 30f) { zMin = -36f; zMax = 36f; }
        GenerateMap();
    }

    private void OnDestroy()
    {
        ClearMap();
    }

    // ------------------------------------------------------------------
    // Map generation
    // ------------------------------------------------------------------

    private void GenerateMap()
    {
        // Reseeds Unity's shared generator from the round, so the same round always produces the
        // same map. Later random draws elsewhere continue from this seed. With no run data the
        // seed is 42.
        UnityEngine.Random.InitState(runData != null ? runData.round * 7919 : 42);

        // Only interior positions are recorded here; border props are placed without separation
        // checks.
        var placed = new List<Vector3>();

        // Interior props
        if (propGroups != null)
        {
            foreach (var group in propGroups)
                PlaceInteriorGroup(group, placed);
        }

        // Border / perimeter props
        if (borderGroups != null)
        {
            foreach (var group in borderGroups)
                PlaceBorderGroup(group, placed);
        }
    }

    // ------------------------------------------------------------------
    // Interior prop placement
    // ------------------------------------------------------------------

    private void PlaceInteriorGroup(PropGroup group, List<Vector3> placed)
    {
        if (group.prefabs == null || group.prefabs.Length == 0) return;

        // Allows 15 tries per requested prop, so a crowded group can end up with fewer than count.
        // A count of 0 places nothing.
        int maxAttempts = group.count * 15;
        int attempts    = 0;
        int spawned     = 0;

        while (spawned < group.count && attempts < maxAttempts)
        {
            attempts++;

            // Interior props use 85% of the bounds; an xRange of 36 gives ±30.6.
            float x = UnityEngine.Random.Range(-xRange * 0.85f, xRange * 0.85f);
            float z = UnityEngine.Random.Range(zMin * 0.85f,    zMax * 0.85f);
            var candidate = new Vector3(x, 0f, z);

            // Candidates all have Y = 0, so this is a pure XZ spacing check.
            if (!IsClear(candidate, placed, minSeparation)) continue;

            placed.Add(candidate);
            SpawnProp(group.prefabs, candidate, group.yOffset,
                      UnityEngine.Random.Range(group.scaleRange.x, group.scaleRange.y),
                      group.removeColliders,
                      group.addColliders);
            spawned++;
        }
    }

    // ------------------------------------------------------------------
    // Border prop placement (perimeter ring)
    // ------------------------------------------------------------------

    private void PlaceBorderGroup(BorderPropGroup group, List<Vector3> placed)
    {
        if (group.prefabs == null || group.prefabs.Length == 0) return;

        float pad = group.borderOffset; // how far past the playable edge to start

        // The four edges of the rectangular border
        float halfX = xRange + pad;
        float halfZ = (zMax - zMin) * 0.5f + pad;
        float midZ  = (zMax + zMin) * 0.5f;

        // North edge (away from camera / far Z)
        PlaceBorderEdge(group, Vector3.right, Vector3.back,
            new Vector3(-halfX, 0f, zMax + pad), halfX * 2f);

        // South edge (near Z, toward camera)
        PlaceBorderEdge(group, Vector3.right, Vector3.forward,
            new Vector3(-halfX, 0f, zMin - pad), halfX * 2f);

        // East edge
        PlaceBorderEdge(group, Vector3.forward, Vector3.left,
            new Vector3(xRange + pad, 0f, midZ - halfZ), halfZ * 2f);

        // West edge
        PlaceBorderEdge(group, Vector3.forward, Vector3.right,
            new Vector3(-xRange - pad, 0f, midZ - halfZ), halfZ * 2f);
    }

    private void PlaceBorderEdge(BorderPropGroup group,
                                 Vector3 along, Vector3 inward,
                                 Vector3 startPos, float length)
    {
        int cnt = group.countPerSide;
        if (cnt <= 0) return;

        // With length 82 and 14 per side, spacing is about 5.86. Each prop sits at the centre of
        // its slot, shifted by up to ±edgeJitter.
        float spacing = length / cnt;

        for (int i = 0; i < cnt; i++)
        {
            float alongOffset = (i + 0.5f) * spacing + UnityEngine.Random.Range(-group.edgeJitter, group.edgeJitter);
            // Depth pushes props inward toward the play area; with depthJitter 4 and a pad of 5
            // they stay at least 1 unit outside the edge.
            float depth   = UnityEngine.Random.Range(0f, group.depthJitter);

            Vector3 pos = startPos
                        + along  * alongOffset
                        + inward * depth;

            float scale = UnityEngine.Random.Range(group.scaleRange.x, group.scaleRange.y);
            // Border props never have their colliders removed; they always go through
            // EnsureColliders.
            SpawnProp(group.prefabs, pos, group.yOffset, scale, addColliders: true);
        }
    }

    // ------------------------------------------------------------------
    // Shared spawn helper
    // ------------------------------------------------------------------

    private void SpawnProp(GameObject[] prefabs, Vector3 xzPos,
                           float yOffset, float scale,
                           bool removeColliders = false,
                           bool addColliders = false)
    {
        GameObject prefab = prefabs[UnityEngine.Random.Range(0, prefabs.Length)];
        // A null prefab entry leaves this slot empty and is not retried.
        if (prefab == null) return;

        // Sample terrain surface
        float surfaceY = GetSurfaceY(xzPos);
        Vector3 spawnPos = new Vector3(xzPos.x, surfaceY + yOffset, xzPos.z);
        Quaternion rot   = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);

        GameObject inst  = Instantiate(prefab, spawnPos, rot);
        // This overwrites the prefab's own root scale.
        inst.transform.localScale = Vector3.one * scale;

        if (removeColliders)
        {
            // Remove all colliders so the player can walk straight through.
            foreach (var col in inst.GetComponentsInChildren<Collider>(true))
                Destroy(col);
        }
        else if (addColliders)
        {
            EnsureColliders(inst);
        }

        spawnedProps.Add(inst);
    }

    /// <summary>
    /// Checks if the prop prefab has a collider; if not, attempts to add one
    /// by analysing mesh renderers in the prefab.
    /// </summary>
    private void EnsureColliders(GameObject inst)
    {
        var colliders = inst.GetComponentsInChildren<Collider>(true);
        if (colliders != null && colliders.Length > 0)
        {
            // Ensure all MeshColliders are convex so the player can physically interact with them smoothly.
            foreach (var col in colliders)
            {
                // A convex hull fills in any hollows of the original mesh.
                if (col is MeshCollider mc && !mc.convex)
                {
                    mc.convex = true;
                }
            }
        }
        else
        {
            // Add MeshColliders to child meshes if missing
            var meshFilters = inst.GetComponentsInChildren<MeshFilter>(true);
            foreach (var mf in meshFilters)
            {
                // Only meshes without a collider on the same object receive one.
                if (mf.sharedMesh != null && mf.gameObject.GetComponent<Collider>() == null)
                {
                    var mc = mf.gameObject.AddComponent<MeshCollider>();
                    mc.sharedMesh = mf.sharedMesh;
                    mc.convex     = true; // Convex for player physics interactions
                }
            }
        }

        // Fallback for burly obstacles like rocks if the mesh collider fails or the model is complex
        if (inst.name.ToLower().Contains("rock"))
        {
            var rend = inst.GetComponentInChildren<Renderer>();
            if (rend != null)
            {
                var bounds = rend.bounds;
                // Uses only the first renderer's world-space bounds; either horizontal size above
                // 0.5 qualifies.
                if (bounds.size.x > 0.5f || bounds.size.z > 0.5f)
                {
                    // Add a BoxCollider to guarantee physics for large rocks
                    var bc = inst.GetComponent<BoxCollider>();
                    if (bc == null) bc = inst.AddComponent<BoxCollider>();
                    
                    // The world-space bounds are converted to local space. A rotated transform can
                    // flip signs, hence the Abs calls below.
                    Vector3 localCenter = inst.transform.InverseTransformPoint(bounds.center);
                    Vector3 localSize = inst.transform.InverseTransformVector(bounds.size);
                    localSize.x = Mathf.Abs(localSize.x);
                    localSize.y = Mathf.Abs(localSize.y);
                    localSize.z = Mathf.Abs(localSize.z);
                    
                    // Ensure vertical height is large enough to block walking UNLESS it is buried on its side
                    if (localSize.y * inst.transform.lossyScale.y < 2.0f)
                    {
                        float requiredHeight = 2.0f / Mathf.Max(0.01f, inst.transform.lossyScale.y);
                        localCenter.y = requiredHeight * 0.5f;
                        localSize.y = requiredHeight;
                    }

                    bc.center = localCenter;
                    bc.size = localSize;
                }
            }
        }
    }

    // ------------------------------------------------------------------
    // Utilities
    // ------------------------------------------------------------------

    private float GetSurfaceY(Vector3 worldPos)
    {
        // Prefer direct Terrain height query when a Terrain reference is assigned.
        if (terrain != null)
        {
            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainSize = terrain.terrainData.size;

            // Points outside the terrain's footprint fall back to the raycast below.
            if (worldPos.x >= terrainPos.x && worldPos.x <= terrainPos.x + terrainSize.x &&
                worldPos.z >= terrainPos.z && worldPos.z <= terrainPos.z + terrainSize.z)
            {
                return terrain.transform.position.y + terrain.SampleHeight(worldPos);
            }
        }

        // Fallback: raycast downward against surface colliders.
        Vector3 origin = new Vector3(worldPos.x, raycastStartHeight, worldPos.z);
        if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, raycastMaxDistance, surfaceMask, QueryTriggerInteraction.Ignore))
            return hit.point.y;

        return 0f; // ultimate fallback — flat ground plane
    }

    private bool IsClear(Vector3 candidate, List<Vector3> placed, float minDist)
    {
        foreach (var p in placed)
            if (Vector3.Distance(candidate, p) < minDist) return false;
        return true;
    }

    private void ClearMap()
    {
        // The null check skips props that were already destroyed elsewhere.
        foreach (var p in spawnedProps)
            if (p != null) Destroy(p);
        spawnedProps.Clear();
    }

    // ------------------------------------------------------------------
    // Inspector data
    // ------------------------------------------------------------------

    [System.Serializable]
    public class PropGroup
    {
        [Tooltip("Prefabs to pick from randomly within this group.")]
        public GameObject[] prefabs;
        [Tooltip("How many instances to place per round.")]
        public int count = 5;
        [Tooltip("Random scale range applied to each instance.")]
        public Vector2 scaleRange = new Vector2(0.8f, 1.4f);
        [Tooltip("Vertical offset so props sit flush on the ground.")]
        public float yOffset = 0f;
        [Tooltip("If true, removes all colliders from spawned instances.")]
        public bool removeColliders = false;
        [Tooltip("If true, adds a MeshCollider to the spawned instances if they don't have one.")]
        public bool addColliders = false;
    }

    [System.Serializable]
    public class BorderPropGroup
    {
        [Tooltip("Prefabs used for the perimeter wall (ideally large trees / rocks).")]
        public GameObject[] prefabs;
        [Tooltip("How many instances per side (total = countPerSide * 4).")]
        public int countPerSide = 14;
        [Tooltip("Scale range — usually larger than interior props.")]
        public Vector2 scaleRange = new Vector2(2f, 4f);
        [Tooltip("Perpendicular depth randomisation so the wall isn't a single flat line.")]
        public float depthJitter = 4f;
        [Tooltip("Along-edge position jitter for irregular spacing.")]
        public float edgeJitter = 2f;
        [Tooltip("How far outside the playable area the border starts.")]
        public float borderOffset = 5f;
        [Tooltip("Vertical offset applied after surface detection.")]
        public float yOffset = 0f;
    }
}
