/*
 * Marker attribute deriving from PropertyAttribute, holding no data or behavior.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute {
}
