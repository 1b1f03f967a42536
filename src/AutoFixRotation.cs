/*
 * Restores the world rotation saved at Start in every LateUpdate, so no later change to it shows
 * on screen.
 */
using UnityEngine;

public class AutoFixRotation : MonoBehaviour {
 
    private Quaternion rotation;
 	
	void Start () {
	    rotation = transform.rotation;
    }
     
    void LateUpdate () {
        transform.rotation = rotation;
    }
}
