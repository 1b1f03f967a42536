/*
 * Adds 10 INT and puts the party's laser skill, if any, into Rampage, undoing both on removal;
 * ExceptOther with BuffOnbasira runs before base setup, and BuffOnbasira does the same with this
 * class.
 */
using UnityEngine;

/// <summary>ケロ・ムーミン - 鉄輪《火防瀧の水流》</summary>
public sealed class BuffIronRing : UberBuff
{
	protected override void OnInitialize ()
	{
		this.ExceptOther<BuffOnbasira> ();
		base.OnInitialize ();

		victim.status.extraINT += 10;
		victim.NotifyStatusUpdate ();

		if (victimParty.laserSkill) {
			victimParty.laserSkill.Rampage (true);
		}
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		if (victimParty.laserSkill) {
			victimParty.laserSkill.Rampage (false);
		}
		victim.status.extraINT -= 10;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
