using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic object pool. Attach to an empty GameObject in the scene.
/// Register by tag; other scripts call GetPool(tag) then GetPooledObject().
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    [Header("Pool Settings")]
    [Tooltip("Unique identifier used to look up this pool via ObjectPooler.GetPool(tag).")]
    public string poolTag = "Default";

    [Tooltip("Prefab to pre-instantiate into the pool.")]
    public GameObject objectToPool;

    [Tooltip("Number of objects to pre-warm at startup.")]
    public int amountToPool = 20;

    [Tooltip("When true, instantiates a new object if the pool is exhausted instead of returning null.")]
    public bool allowGrowth = false;

    private List<GameObject> pooledObjects;

    /// <summary>
    /// Static and shared across scenes. For a duplicate tag, the last pool to run Awake wins.
    /// </summary>
    private static readonly Dictionary<string, ObjectPooler> Registry = new Dictionary<string, ObjectPooler>();

    private void Awake()
    {
        if (Registry.ContainsKey(poolTag))
            Debug.LogWarning($"[ObjectPooler] Duplicate pool tag '{poolTag}'. The previous registration will be overwritten.");

        Registry[poolTag] = this;

        // Pre-warmed in Awake so pools already exist when other scripts look them up in Start.
        pooledObjects = new List<GameObject>(amountToPool);

        for (int i = 0; i < amountToPool; i++)
        {
            pooledObjects.Add(CreateNewObject());
        }
    }

    private void OnDestroy()
    {
        // Removes the entry only if it still points here. Destroying an overwritten duplicate then
        // leaves the newer pool registered.
        if (Registry.ContainsKey(poolTag) && Registry[poolTag] == this)
            Registry.Remove(poolTag);
    }

    /// <summary>Returns the ObjectPooler registered under the given tag, or null with an error log.</summary>
    public static ObjectPooler GetPool(string tag)
    {
        if (Registry.TryGetValue(tag, out ObjectPooler pool))
            return pool;

        Debug.LogError($"[ObjectPooler] No pool registered with tag '{tag}'.");
        return null;
    }

    /// <summary>Returns the first inactive pooled object, or null if exhausted (and allowGrowth == false).</summary>
    public GameObject GetPooledObject()
    {
        if (pooledObjects == null) return null;

        for (int i = 0; i < pooledObjects.Count; i++)
        {
            // Any inactive object counts as free. Callers must activate it before the next
            // request, or the same object is handed out twice.
            if (!pooledObjects[i].activeInHierarchy)
                return pooledObjects[i];
        }

        if (allowGrowth)
        {
            GameObject obj = CreateNewObject();
            pooledObjects.Add(obj);
            return obj;
        }

        return null;
    }

    /// <summary>Deactivates the object and makes it available for reuse.</summary>
    public void ReturnToPool(GameObject obj)
    {
        obj.SetActive(false);
    }

    private GameObject CreateNewObject()
    {
        GameObject obj = Instantiate(objectToPool);
        obj.SetActive(false);
        // Parented under the pool so it is destroyed along with the pool.
        obj.transform.SetParent(transform);
        return obj;
    }
}
