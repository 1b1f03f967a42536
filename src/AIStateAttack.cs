/*
 * Keeps a party following its attack target until the party is attacking that target or the target
 * stops being selectable, then removes itself.
 */
using UnityEngine;
using System.Collections;

public class AIStateAttack : AIState {
	public PartyBehaviour target;

	private IEnumerator Start()
	{
		while (party.isAttacking) {
			yield return null;
		}
		while (target.IsSelectable(party.teamID) && (
			!party.attackState || party.attackState.target != target)) {
			if(party.isControllable){
				var followTarget = (BattleActor)target;
				
				// A sieging target is chased through the actor it is following instead of
				// directly.
				if (target.isSieging && target.followState && target.followState.target) {
					followTarget = target.followState.target;
				}
				
				if(!party.followState || party.followState.target != followTarget){
					party.Follow(followTarget);
				}
			}
			yield return null;
		}

		Destroy (this);
	}
}
