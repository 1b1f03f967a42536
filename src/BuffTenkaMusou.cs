/*
 * Grants large stat bonuses (ATK +30, SPD +6, RNG +4, absorb +50, fire interval ×0.5), adds a
 * level-1 dash in Rampage and puts any melee skill into Rampage with isTenkaMusou set. OnDestroy
 * undoes these in reverse order.
 */
using UnityEngine;

/// <summary>スペカ〜姫路城侵食肉《天墓夢想》</summary>
public sealed class BuffTenkaMusou : UberBuff
{
	/***************/
	// protected methods

	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		victim.status.extraATK += 30;
		victim.status.extraSPD += 6;
		victim.status.extraRNG += 4;
		victim.status.damageAbsorb += 50;
		victim.status.fireIntervalRate *= 0.5f;
		victim.NotifyStatusUpdate ();

		victimParty.AddSkill<SkillDash> (1);
		// The order matters: the dash skill is added before its Rampage is switched on.
		victimParty.dashSkill.Rampage (true);
		if (victimParty.meleeSkill) {
			victimParty.meleeSkill.Rampage (true);
			victimParty.meleeSkill.isTenkaMusou = true;
		}
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		if (victimParty.meleeSkill) {
			victimParty.meleeSkill.isTenkaMusou = false;
			victimParty.meleeSkill.Rampage (false);
		}
		// Rampage is turned off before the dash skill is removed, the reverse of the setup order.
		victimParty.dashSkill.Rampage (false);
		victimParty.RemoveSkill<SkillDash> ();

		victim.status.extraATK -= 30;
		victim.status.extraSPD -= 6;
		victim.status.extraRNG -= 4;
		victim.status.damageAbsorb -= 50;
		victim.status.fireIntervalRate /= 0.5f;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
