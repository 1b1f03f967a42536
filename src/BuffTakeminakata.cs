using UnityEngine;

/// <summary>ケロ２ - 手力《トミカちゃん大回転！》</summary>
public sealed class BuffTakeminakata : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		victim.status.extraATK += 8;
		victim.status.extraSPD += 2;
		victim.status.fireIntervalRate *= 0.8f;
		victim.status.extraGrazeChance += 25;
		victim.status.extraCriticalChance += 25;
		victim.NotifyStatusUpdate ();
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		// Undoes the bonuses of OnInitialize; each figure must equal the amount that was granted.
		victim.status.extraATK -= 8;
		victim.status.extraSPD -= 2;
		victim.status.fireIntervalRate /= 0.8f;
		victim.status.extraGrazeChance -= 25;
		victim.status.extraCriticalChance -= 25;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
