using UnityEngine;

/// <summary>ケロ・サノサ - 古明地こいし『心抵抗』</summary>
public sealed class BuffKoishiHeart : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		victim.status.extraATK += 5 * amount;
		victim.status.extraINT += 5 * amount;
		victim.status.extraRNG += 1 * amount;
		victim.status.extraSPD += 1 * amount;
		victim.NotifyStatusUpdate ();
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		// These are scaled by amount, with the same formula as OnInitialize, so the stats come back
		// to their old values.
		victim.status.extraATK -= 5 * amount;
		victim.status.extraINT -= 5 * amount;
		victim.status.extraRNG -= 1 * amount;
		victim.status.extraSPD -= 1 * amount;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
