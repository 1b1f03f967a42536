/*
 * Orders a siege on an outpost until the party is sieging, then waits for that siege to end and
 * removes itself. An unselectable target ends it early.
 */
using UnityEngine;
using System.Collections;

public class AIStateSiege : AIState {
	public OutpostBehaviour target;

	private IEnumerator Start ()
	{
		while (!party.isSieging) {
			if(!target.IsSelectable(party.teamID)){
				Destroy (this);
				yield break;
			}
			if(party.isControllable){
				if(!party.followState || party.followState.target != target){
					party.BeginSiege(target);
				}
			}
			yield return null;
		}
		while (party.isSieging) {
			yield return null;
		}
		Destroy (this);
	}
}
