/*
 * Turns the object around axis by speed degrees per second, in self or world space.
 */
using UnityEngine;

public class AutoRotator : MonoBehaviour {

	public Space space = Space.Self;
	public Vector3 axis = Vector3.up;
	public float speed  = 1.0f;

	void Update () {
		transform.Rotate(axis, speed * Time.deltaTime, space);
	}
}
