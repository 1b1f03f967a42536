/*
 * Adds 25 damage absorb and multiplies the victim's fire interval rate by 0.8; removal subtracts
 * 25 and divides by 0.8.
 */
using UnityEngine;

/// <summary>まば６ - 紅白《ヒノ・ファンタズム》</summary>
public sealed class BuffHinoPhantasm : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();
		victim.status.damageAbsorb += 25;
		victim.status.fireIntervalRate *= 0.8f;
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;
		victim.status.damageAbsorb -= 25;
		victim.status.fireIntervalRate /= 0.8f;

		base.OnDestroy ();
	}
}
