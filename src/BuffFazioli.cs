/*
 * Adds 30 to the victim party's regeneration while the buff lasts and takes the same 30 back on
 * removal.
 */
using UnityEngine;

/// <summary>魔６ - ファジオリ</summary>
public sealed class BuffFazioli : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();
		victimParty.regeneration += 30;
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;
		victimParty.regeneration -= 30;

		base.OnDestroy ();
	}
}
