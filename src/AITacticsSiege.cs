/*
 * Attacks an enemy outpost, switching to another opposing outpost when the current one falls.
 */
using UnityEngine;

public class AITacticsSiege : AITactics
{
	public OutpostBehaviour target;
	
	protected override void ThinkNewState()
	{
		if (!target || !target.IsSelectable(party.teamID) || aiman.IsDanger(party))
			Destroy(this);
		else
			SiegeTarget(target);
	}

	protected override void OnUpdate()
	{
		if (!target || !target.isAlive)
		{
			if (!target || target.partyID == 1)
			{
				Destroy(this);
				return;
			}
			// Unlike defense, this indexes by the opposing team, 1 - teamID.
			target = batman.outposts[1 - aiman.teamID, 1];
		}
	}
}
