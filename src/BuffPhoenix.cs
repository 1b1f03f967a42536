/*
 * Attaches a copy of the caster's second spell card effect to the victim party and grants +10 ATK,
 * fire interval ×0.6 and +25 melee bonus. OnDestroy reverses the stats first, runs base teardown,
 * then detaches and destroys the effect.
 */
using UnityEngine;

/// <summary>スペカ〜演回《不定芽異人》</summary>
public sealed class BuffPhoenix : UberBuff
{
	private GameObject fx;

	/***************/
	// protected methods

	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		fx = (GameObject)GameObject.Instantiate (casterChar.specaFx [1]);
		victimParty.AddFx (fx, true);

		victim.status.extraATK += 10;
		victim.status.fireIntervalRate *= 0.6f;
		victimParty.meleeDamageBonus += 25;
		victimParty.NotifyStatusUpdate ();
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		// The 0.6 divisor has to match the multiplier used in OnInitialize.
		victim.status.extraATK -= 10;
		victim.status.fireIntervalRate /= 0.6f;
		victimParty.meleeDamageBonus -= 25;
		victimParty.NotifyStatusUpdate ();

		base.OnDestroy ();
		if (fx) {
			victimParty.RemoveFx (fx);
			GameObject.Destroy (fx);
		}
	}
}
