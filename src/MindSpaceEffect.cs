using UnityEngine;

public class MindSpaceEffect : MonoBehaviour {

	public VortexEffect vortex;
	public Fisheye fisheye;

	private float deltaTime;

	void Update() {
		deltaTime += Time.deltaTime;
		// The different frequencies keep the vortex and the two fisheye axes from repeating
		// together.
		vortex.angle = Mathf.Sin(deltaTime * 0.3f) * 10f;
		fisheye.strengthX = Mathf.Sin(deltaTime * 1.1f) * 0.1f;
		fisheye.strengthY = 0.1f + Mathf.Cos(deltaTime) * 0.1f;
	}
}
