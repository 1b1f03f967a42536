/*
 * A marker property attribute with no members of its own.
 */
using UnityEngine;

public class SpecaEffectsAttribute : PropertyAttribute { }
