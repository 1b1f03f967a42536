/*
 * Draws a jittering lightning bolt between two points with a LineRenderer. The points follow the
 * anchors when set, and the bolt is rebuilt at most about every 0.016 s.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class FxLightning : MonoBehaviour {

	public Vector3[] position            = new Vector3[2];
	public Transform[] anchor            = new Transform[2];
	public float width                   = 1.0f;
	public float granularity             = 0.5f;
	public float amplitude               = 0.3f;
	private float time;

	private LineRenderer line;

	public void SetColor(Color c) {
		line.SetColors(c, c);
	}

	void Awake() {
		line = GetComponent<LineRenderer>();
	}
	
	void Update() {
		if(!line.enabled) { return; }
		if(Time.time - time < 0.016f) { return; }
		time = Time.time;
		if(anchor[0] != null) { position[0] = anchor[0].position; }
		if(anchor[1] != null) { position[1] = anchor[1].position; }
		var v = position[1] - position[0];
		// Adds one jittered point per granularity of length: a length of 2 with granularity 0.5
		// gives 4 inner points and 6 vertices, while both endpoints stay exact.
		var n = Mathf.FloorToInt(v.magnitude / granularity);
		line.SetVertexCount(n + 2);
		line.SetWidth(width, width);
		line.SetPosition(0, position[0]);
		for(var i = 1; i <= n; i++) {
			var d = new Vector3(
				Random.Range(-1.0f, 1.0f) * amplitude,
				Random.Range(-1.0f, 1.0f) * amplitude,
				Random.Range(-1.0f, 1.0f) * amplitude
			);
			line.SetPosition(i, position[0] + v * ((float)i / (n + 1)) + d);
		}
		line.SetPosition(n + 1, position[1]);
	}
}
