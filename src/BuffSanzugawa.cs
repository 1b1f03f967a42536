/*
 * Adds 16 ATK and 50 damage absorb to the victim and notifies the change; OnDestroy subtracts the
 * same numbers before base teardown.
 */
using UnityEngine;

/// <summary>スペカ〜さんずがわさん『サンダルファオン』</summary>
public sealed class BuffSanzugawa : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();
		victim.status.extraATK += 16;
		victim.status.damageAbsorb += 50;
		victim.NotifyStatusUpdate ();
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;
		victim.status.extraATK -= 16;
		victim.status.damageAbsorb -= 50;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
