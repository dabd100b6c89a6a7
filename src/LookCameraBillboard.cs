/*
 * Each frame, turns the object so its forward and up directions match a camera's. It uses
 * lookCamera if one is set, and Camera.main otherwise.
 */
using UnityEngine;

public class LookCameraBillboard : MonoBehaviour {
    public Camera lookCamera;
    void Update () {
        if(lookCamera == null) {
            transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
            Camera.main.transform.rotation * Vector3.up); 
        } else {
            transform.LookAt(transform.position + lookCamera.transform.rotation * Vector3.forward,
            lookCamera.transform.rotation * Vector3.up); 
        }
    }
}
