/*
 * Polls every particle system on the object and its children once per frame from a coroutine
 * Start, and destroys the object once none is still alive.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AutoDestroyParticle : MonoBehaviour {

	IEnumerator Start() {
		var particles = GetComponents<ParticleSystem>().Concat(GetComponentsInChildren<ParticleSystem>());
		for(; ; ) {
			var isAlive = false;
			foreach(var p in particles) {
				if(p.IsAlive()) { isAlive = true; break; }
			}
			if(isAlive) {
				yield return null;
			} else {
				break;
			}
		}
		Object.Destroy(gameObject);
	}
}
