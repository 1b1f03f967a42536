/*
 * Grants stat bonuses that grow linearly with amount, and OnDestroy reverses each with the same
 * formula, so amount must stay unchanged while the buff is active.
 */
using UnityEngine;

/// <summary>だいずパチュレミエさくや『飛翔の剣』</summary>
public sealed class BuffHisouNoKen : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();
		// With amount 1: ATK +13, SPD +2, fire interval ×0.78, critical +23, absorb +35, melee
		// bonus +45; amount 0 still gives the constant parts.
		victim.status.extraATK += 5 + 8 * amount;
		victim.status.extraSPD += 0 + 2 * amount;
		victim.status.fireIntervalRate *= 0.9f - 0.12f * amount;
		victim.status.extraCriticalChance += 10 + 13 * amount;
		victim.status.damageAbsorb += 10 + 25 * amount;
		victimParty.meleeDamageBonus += 20 + 20 * amount;
		victim.NotifyStatusUpdate ();
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;
		victim.status.extraATK -= 5 + 8 * amount;
		victim.status.extraSPD -= 0 + 2 * amount;
		victim.status.fireIntervalRate /= 0.9f - 0.12f * amount;
		victim.status.extraCriticalChance -= 10 + 13 * amount;
		victim.status.damageAbsorb -= 10 + 25 * amount;
		victimParty.meleeDamageBonus -= 20 + 20 * amount;
		victim.NotifyStatusUpdate ();
		base.OnDestroy ();
	}
}
