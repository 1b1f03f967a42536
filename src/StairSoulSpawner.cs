/*
 * Calls Spawn at start and again whenever timer, counted down by battle time, reaches zero.
 */
using UnityEngine;

public partial class StairSoulSpawner : MonoBehaviour {

	public GameObject soulPrefab;

	private float timer;

	void Start() {
		Spawn();
	}

	void Update() {
		timer -= BattleTime.deltaTime;
		if(timer <= 0) {
			Spawn();
		}
	}
}
