/*
 * Pursues one enemy party until it can no longer be selected or the party is in danger, and
 * supports the attack with spell cards.
 */
using UnityEngine;

public class AITacticsKill : AITactics
{
	public PartyBehaviour target;
	
	protected override void ThinkNewState()
	{
		if (!target || !target.IsSelectable(party.teamID) || aiman.IsDanger(party))
			Destroy(this);
		else
			AttackTarget(target);
	}

	protected override void OnUpdate()
	{
		if (!target || !specaOrderChance)
			return;
		// Targets above half HP get a debuff card and weaker ones a damage card; the self-buff is
		// tried only if that order fails.
		if (target.hpRatio > 0.5f)
		{
			if (aiman.OrderSpellCard(SpecaBehaviour.EffectType.Debuff, target))
				return;
		}
		else
		if (aiman.OrderSpellCard(SpecaBehaviour.EffectType.Damage, target))
			return;
		if (!aiman.IsDanger(party) &&
			aiman.OrderSpellCard(SpecaBehaviour.EffectType.Buff, party))
			return;
	}
}
