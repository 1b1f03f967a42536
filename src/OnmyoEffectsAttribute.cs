/*
 * Marker PropertyAttribute with no members, so it holds no data of its own.
 */
using UnityEngine;

public class OnmyoEffectsAttribute : PropertyAttribute
{
}
