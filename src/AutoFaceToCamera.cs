/*
 * In LateUpdate each frame, turns the object to face the battle's main camera.
 */
using UnityEngine;

public class AutoFaceToCamera : MonoBehaviour {

	void LateUpdate () {
		transform.LookAt(BattleManager.instance.battleCamera.mainCamera.transform);
	}
}
