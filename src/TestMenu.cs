/*
 * Loads the Title scene as soon as this component starts.
 */
using UnityEngine;

public class TestMenu : MonoBehaviour
{
    void Start()
    {
        Application.LoadLevel("Title");
    }
}
