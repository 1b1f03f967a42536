using UnityEngine;

public partial class HakugyokuSoulSpawner {

	/// <summary>
	/// Seconds between two souls, drawn anew for each one.
	/// </summary>
	const float MinInterval = 1.0f, MaxInterval = 3.0f;

	/// <summary>
	/// Puts a soul at the spawner and starts the wait for the next one.
	/// </summary>
	void Spawn() {
		Instantiate(soulPrefab, transform.position, transform.rotation);
		timer = Random.Range(MinInterval, MaxInterval);
	}
}
