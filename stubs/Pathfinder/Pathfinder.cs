// Stand-in for the grid pathfinder that scans the map for the bots: a plain stand-in. The bots' paths come
// from the engine's navigation stand-in, so a rescan of the map's bounds has nothing to do.
using UnityEngine;

public class Pathfinder : MonoBehaviour
{
    public static Pathfinder Instance;

    void Awake() { Instance = this; }

    public void DynamicRaycastUpdate(Bounds bounds) { }
}
