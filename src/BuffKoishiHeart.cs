using UnityEngine;

/// <summary>ケロ・サノサ - 古明地こいし『心抵抗』</summary>
public sealed class BuffKoishiHeart : UberBuff
{
	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		// These are scaled by amount. Whatever applies them has to use the same formula for the
		// stats to come back to their old values.
		victim.status.extraATK -= 5 * amount;
		victim.status.extraINT -= 5 * amount;
		victim.status.extraRNG -= 1 * amount;
		victim.status.extraSPD -= 1 * amount;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
