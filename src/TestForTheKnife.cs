/*
 * Keeps a static list of the transforms of all enabled instances, adding on enable and removing on
 * disable, without duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestForTheKnife : MonoBehaviour
{
    private void OnEnable()
    {
        if (!testKnife.Contains(transform))
        {
            testKnife.Add(transform);
        }
    }

    private void OnDisable()
    {
        if (testKnife.Contains(transform))
        {
            testKnife.Remove(transform);
        }
    }

    public static List<Transform> testKnife = new List<Transform>();
}
