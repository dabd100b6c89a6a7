// Stand-in for the ObjectPool plug-in (the CreatePool, Spawn and Recycle extensions): a small working pool.
// Spawn takes an inactive copy of the prefab from its pool (a new copy when the pool is empty), places it
// (the prefab's local place under the given parent, or at the given position) and activates it. Recycle
// deactivates a spawned copy (once) and keeps it under a hidden holder for the next Spawn; an object that no pool
// spawned is destroyed. Pools belong to the scene: a scene load destroys their copies.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
    static readonly Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);
    static GameObject holder;

    [RuntimeInitializeOnLoadMethod]
    static void ResetState() { pools.Clear(); spawned.Clear(); holder = null; }

    static List<GameObject> Pool(GameObject prefab)
    {
        List<GameObject> list;
        if (!pools.TryGetValue(prefab, out list)) pools[prefab] = list = new List<GameObject>();
        return list;
    }

    public static void CreatePool<T>(this T prefab) where T : Component { Pool(prefab.gameObject); }

    public static T Spawn<T>(this T prefab) where T : Component { return Take(prefab, null, null); }
    public static T Spawn<T>(this T prefab, Transform parent) where T : Component { return Take(prefab, parent, null); }
    public static T Spawn<T>(this T prefab, Vector3 position) where T : Component { return Take(prefab, null, position); }

    static T Take<T>(T prefab, Transform parent, Vector3? position) where T : Component
    {
        List<GameObject> list = Pool(prefab.gameObject);
        list.RemoveAll(go => go == null);
        GameObject copy;
        if (list.Count == 0)
            copy = position.HasValue ? Object.Instantiate(prefab.gameObject, position.Value, prefab.transform.rotation, parent)
                : Object.Instantiate(prefab.gameObject, parent);
        else
        {
            copy = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            Transform t = copy.transform;
            t.SetParent(parent, false);
            t.localPosition = prefab.transform.localPosition;
            t.localRotation = prefab.transform.localRotation;
            t.localScale = prefab.transform.localScale;
            if (position.HasValue) t.position = position.Value;
            copy.SetActive(true);
        }
        spawned[copy] = prefab.gameObject;
        return copy.GetComponent<T>();
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        if (obj == null) return;
        GameObject go = obj.gameObject, prefab;
        if (holder != null && go.transform.parent == holder.transform) return;
        if (!spawned.TryGetValue(go, out prefab))
        {
            Object.Destroy(go);
            return;
        }
        spawned.Remove(go);
        go.SetActive(false);
        if (holder == null) holder = new GameObject("ObjectPool");
        go.transform.SetParent(holder.transform, false);
        Pool(prefab).Add(go);
    }
}
