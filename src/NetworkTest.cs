/*
 * Draws an Exit button that returns to the previous scene and destroys this component.
 */
using UnityEngine;

public class NetworkTest : MonoBehaviour
{
    void OnGUI()
    {
        if (GUILayout.Button("Exit"))
        {
            StageDB.GotoPreviousScene();
            Destroy(this);
        }
    }
}
