using UnityEngine;

/// <summary>
/// Empty Start and Update bodies still make Unity call them each frame.
/// </summary>
public class LevelEditorIconClick : MonoBehaviour {
    
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
