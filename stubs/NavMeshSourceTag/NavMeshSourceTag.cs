// Stand-in for the navigation sample's NavMeshSourceTag: a plain marker for objects that the runtime
// navigation mesh is built from.
using UnityEngine;

public class NavMeshSourceTag : MonoBehaviour { }
