// Stand-in for the HSV colour picker (UI): a plain stand-in holding the picked colour.
using UnityEngine;

public class HSVPicker : MonoBehaviour
{
    public Color currentColor = Color.white;

    public void AssignColor(Color color) { currentColor = color; }
}
