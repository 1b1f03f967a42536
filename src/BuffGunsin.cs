/*
 * Raises the victim's ATK by 10, INT by 5 and damage absorb by 25 and scales its fire interval
 * rate by 0.75 while active; OnDestroy subtracts and divides by the same figures to restore them.
 */
using UnityEngine;

/// <summary>ケロ４ - 軍神《男神》</summary>
public sealed class BuffGunsin : UberBuff
{
	private GameObject fxPrefab;
	private static int count = 0;
	private int lastCount;

	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		victim.status.extraATK += 10;
		victim.status.extraINT += 5;
		victim.status.fireIntervalRate *= 0.75f;
		victim.status.damageAbsorb += 25;
		victim.NotifyStatusUpdate ();

		fxPrefab = casterChar.specaFx[1];
		lastCount = count;
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		victim.status.extraATK -= 10;
		victim.status.extraINT -= 5;
		victim.status.fireIntervalRate /= 0.75f;
		victim.status.damageAbsorb -= 25;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
