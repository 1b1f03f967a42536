/*
 * Bobs the object up and down around its starting local position on a sine wave of height range.
 * randomStart starts at a random phase instead of the current time.
 */
using UnityEngine;

public class AutoUpDown : MonoBehaviour {

	public float range = 1.0f;
	public float speed = 1.0f;
	public bool randomStart = false;

	private Vector3 iniPos;
	private float phase;

	void Awake() {
		iniPos = transform.localPosition;
		phase = randomStart ? Random.Range(0.0f, Mathf.PI * 2.0f) : Time.time;
	}
	
	void Update () {
		transform.localPosition = iniPos + new Vector3(0.0f, Mathf.Sin(phase * speed) * range, 0.0f);
		phase += Time.deltaTime;
	}
}
