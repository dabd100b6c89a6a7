/*
 * Half a second after Start, points the sibling LookCameraBillboard at the editor camera if one
 * exists; otherwise the billboard keeps its current camera.
 */
using RTEditor;
using UnityEngine;

public class SetLevelEditorLookCamera : MonoBehaviour
{
    LookCameraBillboard mLookCameraBillboard;
    private void Start()
    {
        mLookCameraBillboard = GetComponent<LookCameraBillboard>();
        Invoke("DelayedSetCameraLookBillboard", 0.5f);
    }
    void DelayedSetCameraLookBillboard()
    {
        if(EditorCamera.Instance != null)
        {
            mLookCameraBillboard.lookCamera = EditorCamera.Instance.Camera;
        }
    }
}
