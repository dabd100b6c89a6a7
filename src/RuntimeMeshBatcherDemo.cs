/*
 * Spawns a 100×100 grid of floor prefabs and offers buttons to batch and unbatch them. The
 * combined parent is kept and handed back when uncombining.
 */
using UnityEngine;

public class RuntimeMeshBatcherDemo : MonoBehaviour {

    private GameObject _rmbParent;

    void Start()
    {
        for (int y = 0; y < 100; y++)
        {
            for (int x = 0; x < 100; x++)
            {
                GameObject block = Instantiate(Resources.Load<GameObject>("RMBPrefabs/StoneFloor"));
                // With 6-unit spacing, y = 0 gives x = -300 and y = 99 gives x = 294.
                block.transform.position = new Vector3((y - 50) * 6, 0, x * 6);
            }
        }
    }

    void OnGUI()
    {
        if(GUI.Button(new Rect(25, 25, 200, 30), "Combine Meshes"))
        {
            CombineMeshes();
        }
        if (GUI.Button(new Rect(25, 60, 200, 30), "Uncombine Meshes"))
        {
            UncombineMeshes();
        }
    }

    public void CombineMeshes()
    {
        _rmbParent = RuntimeMeshBatcherController.instance.CombineMeshes();
    }

    public void UncombineMeshes()
    {
        // Before any combine, this passes null.
        RuntimeMeshBatcherController.instance.UncombineMeshes(_rmbParent);
    }
}
