// Stand-in for the Runtime Mesh Batcher's controller: a plain stand-in. Nothing is drawn, so there are no
// meshes to merge: CombineMeshes makes the parent object a combine would hold and marks the scene as
// combined; UncombineMeshes removes that parent again.
using UnityEngine;

public class RuntimeMeshBatcherController : MonoBehaviour
{
    public static RuntimeMeshBatcherController instance;
    public bool initCombined;
    GameObject combined;

    void Awake() { instance = this; }

    public GameObject CombineMeshes()
    {
        combined = new GameObject("Combined Meshes");
        initCombined = true;
        return combined;
    }

    public void UncombineMeshes(GameObject parent = null)
    {
        if (parent == null) parent = combined;
        if (parent != null) Destroy(parent);
        initCombined = false;
    }
}
