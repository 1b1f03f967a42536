/*
 * Lets the mouse target an outpost: after any pause it finds the parent OutpostBehaviour, sets
 * ControllerBase.targetActor while hovered, and removes itself once the outpost dies.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshCollider))]
public class OutpostSelector : MonoBehaviour
{
	OutpostBehaviour outpost;
	
	IEnumerator Start ()
	{
		while (BattleTime.isPaused) {
			yield return null;
		}
		
        outpost = GetComponentInParent<OutpostBehaviour>();
		
		while (outpost.isAlive) {
			yield return null;
		}
		Destroy (this);
	}

	void OnMouseOver ()
	{
		// ターゲットフロア更新
		if (outpost && outpost.IsSelectable()) {
			ControllerBase.targetActor = outpost;
    	}
	}
}
