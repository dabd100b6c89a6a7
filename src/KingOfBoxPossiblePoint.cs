/*
 * Tracks enabled instances in a shared static list, adding on enable and removing on disable, and
 * draws a 7.5-radius wire sphere when selected.
 */
using UnityEngine;
using System.Collections.Generic;
public class KingOfBoxPossiblePoint : MonoBehaviour
{

    public  static List<KingOfBoxPossiblePoint> points = new List<KingOfBoxPossiblePoint>();


    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, 7.5f);
    }

    void OnEnable()
    {
        if (!points.Contains(this))
            points.Add(this);
    }

    void OnDisable()
    {
        if (points.Contains(this))
            points.Remove(this);
    }
}
