/*
 * Animates the vortex angle (±10) and the fisheye strengths with sine and cosine waves of elapsed
 * time; strengthY swings between 0 and 0.2.
 */
using UnityEngine;

public class MindSpaceEffect : MonoBehaviour {

	public VortexEffect vortex;
	public Fisheye fisheye;

	private float elapsed;

	void Update() {
		elapsed += Time.deltaTime;
		vortex.angle = Mathf.Sin(elapsed * 0.3f) * 10f;
		fisheye.strengthX = Mathf.Sin(elapsed * 1.1f) * 0.1f;
		fisheye.strengthY = 0.1f + Mathf.Cos(elapsed) * 0.1f;
	}
}
