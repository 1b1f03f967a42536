/*
 * Unity's PropertyAttribute lets a PropertyDrawer render the tagged field; this one carries a
 * selected index and an enableOnly flag.
 */
using UnityEngine;

public class SceneNameAttribute : PropertyAttribute
{
    public int selectedValue = 0;
    public bool enableOnly = true;

    public SceneNameAttribute() { enableOnly = true; }
    public SceneNameAttribute(bool enableOnly) { this.enableOnly = enableOnly; }
}
