using System.Collections.Generic;
using UnityEngine;

public enum TransformHelperType
{
    None
}

/// <summary>
/// Marks a transform as one of the editor's tool helpers; enabled helpers are listed in mHelpers.
/// </summary>
public class TransformToolHelper : MonoBehaviour
{
    public static List<TransformToolHelper> mHelpers = new List<TransformToolHelper>();

    public TransformHelperType helperType;

    void OnEnable()
    {
        if (!mHelpers.Contains(this))
            mHelpers.Add(this);
    }

    void OnDisable()
    {
        mHelpers.Remove(this);
    }
}
