/*
 * Keeps a party guarding an outpost. Each think step sends it back inside the outpost's outer
 * ring, sends it to heal when low, ends the tactic once every other party near the outpost is
 * allied, dead or over 10 units away, or else waits. Each update swaps in another outpost if the
 * guarded one falls, then may order buff or purify cards.
 */
using UnityEngine;
using System.Linq;

public class AITacticsDefense : AITactics
{
	public OutpostBehaviour target;
	
	protected override void ThinkNewState()
	{
		if (!target || !target.isAlive)
			Destroy(this);
		else
		if (party.isInBase && (party.hpRatio > 0.8f || party.currentHP > 1200) ||
			(party.position - target.position).sqrMagnitude > target.sqrOuterRingSize)
			MoveToRandomPosition(target.position, target.outerRingSize * 0.9f);
		else
		if (aiman.difficulty > 1 && !party.isDead && party.hpRatio < 0.3f &&
			batman.timeRemain > 15f)
			HealInBase(Mathf.CeilToInt(party.maxHP * 0.8f));
		else
		if (target.otherParties.All(o => o.party.teamID == party.teamID ||
			!o.party.isAlive || o.sqrDistance > 100f))
			Destroy(this);
		else
			WaitForSeconds(2f / aiman.difficulty);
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
			target = batman.outposts[aiman.teamID, 1];
		}
		if (!specaOrderChance)
			return;
		if (!aiman.IsDanger(party) &&
			aiman.OrderSpellCard(SpecaBehaviour.EffectType.Buff, party))
			return;
		if (party.GetComponent<DebuffBase>() &&
			aiman.OrderSpellCard(SpecaBehaviour.EffectType.Purify, party))
			return;
	}
}
