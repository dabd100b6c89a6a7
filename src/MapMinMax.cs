/*
 * In Start, stores this transform in the static min or max slot, chosen by isMin; the last one to
 * start wins.
 */
using UnityEngine;

public class MapMinMax : MonoBehaviour {
    public static Transform min;
    public static Transform max;
    public bool isMin;

    private void Start()
    {
        if (isMin)
        {
            min = transform;
        }
        else
        {
            max = transform;
        }
    }


}
