/*
 * Calls Spawn at start and again whenever timer runs out, counting down by battle time during a
 * battle and otherwise by frame time.
 */
using UnityEngine;

public partial class HakugyokuSoulSpawner : MonoBehaviour {

	public GameObject soulPrefab;

	private float timer;

	void Start() {
		Spawn();
	}

	void Update() {
		if(BattleManager.instance) {
			timer -= BattleTime.deltaTime;
		} else {
			timer -= Time.deltaTime;
		}
		if(timer <= 0) {
			Spawn();
		}
	}
}
