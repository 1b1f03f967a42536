using UnityEngine;
using System.Collections;

public class AIStateHealInBase : AIState {
	public int goal;
	OutpostBehaviour ordered;

	/// <summary>
	/// Runs while alive: stops once regeneration is non-negative and HP has reached goal. If the
	/// party dies, it waits after death for HP to reach goal.
	/// </summary>
	private IEnumerator Start ()
	{
		while (party.isAlive) {
			if(party.regeneration >= 0 && party.currentHP >= goal){
				Destroy (this);
				yield break;
			}

			if(party.isControllable){
				var id = party.FindNearestOutpostID(party.position, party.teamID);
				var outpost = batman.outposts[party.teamID, id];
				// BeginEnterBase is called once for this outpost, and again only when the party stops
				// following it (a follow left by an earlier state does not enter the base).
				if(!party.followState || party.followState.target != outpost || ordered != outpost){
					party.BeginEnterBase(outpost);
					ordered = outpost;
				}
			}
			yield return null;
		}

		while (party.currentHP < goal) {
			yield return null;
		}
		Destroy (this);
	}
}
