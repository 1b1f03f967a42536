/*
 * Boosts the victim party's melee: 85 graze chance, a level-1 SkillDash, melee Rampage and +50
 * melee bonus, plus an attached effect. The OnDamage handler, subscribed to victim.onDamage,
 * flashes that effect with its sound; OnDestroy undoes everything in reverse order.
 */
using UnityEngine;

/// <summary>スペカ〜殺戮噐ン天・切れ内界男女差</summary>
public sealed class BuffKirenai : UberBuff
{
	private GameObject fx;
	private ParticleSystem fxParticle;

	/*****************/
	// private methods

	private new void OnDamage (BattleActor attacker, int damage, int actualDamage, bool isCritical)
	{
		// Only hits that deal zero damage trigger the flash and sound.
		if (damage == 0) {
			fxParticle.Play ();
			SoundManager.PlaySE (fx.audio.clip);
		}
	}

	/***************/
	// protected methods

	protected override void OnInitialize ()
	{
		base.OnInitialize ();

		victim.status.extraGrazeChance += 85;
		victimParty.AddSkill<SkillDash> (1);
		if (victimParty.meleeSkill) victimParty.meleeSkill.Rampage (true);
		victimParty.meleeDamageBonus += 50;
		fx = (GameObject)GameObject.Instantiate (casterChar.specaFx [1]);
		fxParticle = fx.GetComponentInChildren<ParticleSystem> ();
		victimParty.AddFx (fx, true);
		victim.onDamage += OnDamage;
	}

	protected override void OnDestroy ()
	{
		if (!BattleManager.exists) return;

		// Unsubscribed first so no later hit reaches the handler while its effect is being
		// destroyed.
		victim.onDamage -= OnDamage;
		if (fx) {
			victimParty.RemoveFx (fx);
			GameObject.Destroy (fx);
		}
		victimParty.meleeDamageBonus -= 50;
		if (victimParty.meleeSkill) victimParty.meleeSkill.Rampage (false);
		victimParty.RemoveSkill<SkillDash> ();
		victim.status.extraGrazeChance -= 85;

		base.OnDestroy ();
	}
}
