/*
 * Buffs the victim with one of two bonus sets chosen by amount, healing first when the caster is
 * under control, and removes the same set when destroyed. After base teardown it may add
 * DebuffTensaiYakusi lasting debuffTime, which is fixed from the caster's INT at the start.
 */
using UnityEngine;

/// <summary>スペカ〜天子《東方北極斬り》</summary>
public sealed class BuffTensaiYakusi : UberBuff
{
	private int debuffTime;

	/***************/
	// protected methods

	protected override void OnInitialize ()
	{
		// 知力が上がると短縮. 頭打ちなし
		debuffTime = 40 - caster.status.INT * 5 / 7;

		// debuffTime above uses integer division: caster INT 14 gives 40 - 70/7 = 30, INT 10 gives
		// 40 - 50/7 = 33.
		base.OnInitialize ();

		// amount 1 takes the strong set with a 300 heal; any other amount takes the weaker set
		// with a 150 heal.
		if (amount == 1) {
			if (caster.isUnderControl) {
				victim.Heal (caster, 300, true);
			}
			victim.status.extraATK += 20;
			victim.status.extraINT += 6;
			victim.status.extraSPD += 2;
			victim.status.extraRNG += 2;
			victim.status.fireIntervalRate *= 0.6f;
			victimParty.NotifyStatusUpdate ();
		} else {
			if (caster.isUnderControl) {
				victim.Heal (caster, 150, true);
			}
			victim.status.extraATK += 7;
			victim.status.extraINT += 3;
			victim.status.extraSPD += 1;
			victim.status.extraRNG += 1;
			victim.status.fireIntervalRate *= 0.8f;
			victimParty.NotifyStatusUpdate ();
		}
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		// Must pick the same branch as OnInitialize, so amount must not change in between.
		if (amount == 1) {
			victim.status.extraATK -= 20;
			victim.status.extraINT -= 6;
			victim.status.extraSPD -= 2;
			victim.status.extraRNG -= 2;
			victim.status.fireIntervalRate /= 0.6f;
			victimParty.NotifyStatusUpdate ();
		} else {
			victim.status.extraATK -= 7;
			victim.status.extraINT -= 3;
			victim.status.extraSPD -= 1;
			victim.status.extraRNG -= 1;
			victim.status.fireIntervalRate /= 0.8f;
			victimParty.NotifyStatusUpdate ();
		}

		base.OnDestroy ();

		// The follow-up debuff needs a controlled caster, a living victim and a buff that ended
		// without being dispelled; it carries the same amount.
		if (caster.isUnderControl && !victim.isDead && !isDispeled) {
			victim.AddBuff<DebuffTensaiYakusi> (caster, amount, debuffTime);
		}
	}
}
