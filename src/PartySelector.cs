/*
 * Lets the mouse pick a party: after unpause, the capsule collider is enabled each frame only
 * while the parent party is selectable, and hovering sets ControllerBase.targetActor.
 */
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
[SelectionBase]
public class PartySelector : MonoBehaviour {
	private PartyBehaviour party;

	System.Collections.IEnumerator Start() {
		while (BattleTime.isPaused)  yield return null;

		this.party = this.GetComponentInParent(typeof(PartyBehaviour)) as PartyBehaviour;
		while (true) {
			this.collider.enabled = this.party.IsSelectable();
			yield return null;
		}
	}

	void OnMouseOver() {
		if (this.party && this.party.IsSelectable()) {
			ControllerBase.targetActor = this.party;
		}
	}
}
