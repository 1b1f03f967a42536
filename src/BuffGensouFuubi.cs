using UnityEngine;

/// <summary>スペカ〜吹体《幻巣飛影陣》</summary>
public sealed class BuffGensouFuubi : UberBuff
{
	private GameObject[] specaFx;
	private GameObject fx;

	/*************/
	// public methods

	public void StartFx ()
	{
		// The dash effect follows the leader while the dash lasts; StopFx lets it fade.
		fx = (GameObject)GameObject.Instantiate (specaFx [1]);
		victimParty.AddFx (fx, false);
	}

	public void StopFx ()
	{
		// Detaches the effect and lets the particles finish before they destroy themselves.
		// Clearing fx afterwards makes OnDestroy skip it. A dash that began before the buff came
		// has no effect to stop.
		if (!fx) return;
		victimParty.RemoveFx (fx);
		fx.particleSystem.Stop ();
		fx.AddComponent<AutoDestroyParticle> ();
		fx = null;
	}

	/***************/
	// protected methods

	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		specaFx = casterChar.specaFx;
		victim.status.extraSPD += 3;
		victim.NotifyStatusUpdate ();
		// Rampage is only switched when the party has a dash skill; OnDestroy checks the same way.
		if (victimParty.dashSkill) victimParty.dashSkill.Rampage (true);
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;
		if (victimParty.dashSkill) victimParty.dashSkill.Rampage (false);
		victim.status.extraSPD -= 3;
		victim.NotifyStatusUpdate ();

		base.OnDestroy ();
		if (fx) {
			victimParty.RemoveFx (fx);
			// A living victim lets the effect fade out. A dead one has it destroyed at once.
			if (victim.isAlive) {
				fx.AddComponent<AutoDestroyParticle> ();
			} else {
				GameObject.Destroy (fx);
			}
		}
	}
}
