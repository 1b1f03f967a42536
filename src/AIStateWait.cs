/*
 * Pauses for time seconds of battle time, then removes itself.
 */
using UnityEngine;
using System.Collections;

public class AIStateWait : AIState {
	public float time;

	IEnumerator Start () {
		yield return StartCoroutine(BattleTime.WaitForSeconds(time));
		Destroy (this);
	}
}
