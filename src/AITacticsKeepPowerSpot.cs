/*
 * Holds the power spot at the origin: it returns to the spot when out of range, attacks enemies
 * close to the spot, and otherwise waits and may buff itself.
 */
using UnityEngine;
using System.Linq;

public class AITacticsKeepPowerSpot : AITactics
{
	protected override void ThinkNewState()
	{
		if (party.position.sqrMagnitude > PowerSpotBehaviour.SqrRange)
			MoveToRandomPosition(Vector3.zero, 5f);
		else
		{
			var closest = party.otherParties.FirstOrDefault(
				o => o.party.teamID != party.teamID &&
				o.party.IsSelectable(party.teamID) && o.sqrDistance < 100f);
			// An enemy is attacked only if it is within 10 units of the party and also within 10
			// units of the origin.
			if (closest.party != null && closest.party.position.sqrMagnitude < 100f)
				AttackTarget(closest.party);
			else
				WaitForSeconds(2f / aiman.difficulty);
		}
	}

	protected override void OnUpdate()
	{
		if (specaOrderChance && !aiman.IsDanger(party))
			if (aiman.OrderSpellCard(SpecaBehaviour.EffectType.Buff, party))
				return;
	}
}
