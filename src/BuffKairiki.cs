/*
 * Adds 30 ATK and 75 damage absorb to the victim, notifies the status change, and subtracts both
 * again when destroyed.
 */
using UnityEngine;

// だいずパチュレミエさくや『怪力乱神』
public sealed class BuffKairiki : UberBuff
{
	protected override void OnInitialize ()
	{
		base.OnInitialize ();
		victim.status.extraATK += 30;
		victim.status.damageAbsorb += 75;
		victim.NotifyStatusUpdate ();
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;
		victim.status.extraATK -= 30;
		victim.status.damageAbsorb -= 75;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
	}
}
