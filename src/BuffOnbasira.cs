/*
 * Pairs with BuffIronRing: calls ExceptOther with BuffIronRing before base setup, then adds 10 INT
 * and turns on laser Rampage if the party has a laser skill; removal reverses both.
 */
using UnityEngine;

/// <summary>ケロ３ - 御柱《数ミリ秒の神 御柱上》</summary>
public sealed class BuffOnbasira : UberBuff
{
	protected override void OnInitialize ()
	{
		this.ExceptOther<BuffIronRing> ();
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
