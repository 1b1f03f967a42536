/*
 * Sends a damaged party home to heal until it is full or in base, ordering heal and purify cards
 * on the way.
 */
using UnityEngine;

public class AITacticsHeal : AITactics
{
	protected override void ThinkNewState()
	{
		if (party.regeneration >= 0 && (party.hpRatio >= 1f ||
			(party.GetCurrentSkillLevel(SkillType.治癒) > 0 && party.hpRatio > 0.9f) || party.isInBase))
			Destroy(this);
		else
			HealInBase(party.maxHP - (35 + party.regeneration / 3) * 2 * party.exitTime);
	}
	
	protected override void OnUpdate()
	{
		if (!specaOrderChance)
			return;
		if (aiman.OrderSpellCard(SpecaBehaviour.EffectType.Heal, party))
			return;
		if (party.GetComponent<DebuffBase>() &&
			aiman.OrderSpellCard(SpecaBehaviour.EffectType.Purify, party))
			return;
	}
}
