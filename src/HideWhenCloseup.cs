using UnityEngine;

public class HideWhenCloseup : MonoBehaviour {
	public GameObject hideTarget;
	public BattleCamera battleCamera;

	void Start() {
		// The component disables and removes itself when it lacks a reference, so Update never
		// sees null fields.
		if(hideTarget == null || battleCamera == null) {
			enabled = false;
			Destroy(this);
		}
	}

	void Update() {
		// The target shows only in bird's-eye view; SetActive is called only when the state
		// changes.
		if(battleCamera.isBirdviewMode) {
			if(!hideTarget.activeSelf) {
				hideTarget.SetActive(true);
			}
		} else {
			if(hideTarget.activeSelf) {
				hideTarget.SetActive(false);
			}
		}
	}
}
