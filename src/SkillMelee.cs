/*
 * Strikes on contact each update while the skill is ready and the party can attack or is dashing.
 * Targets are parties within a squared range. Normally only the first target is hit;
 * isMissingPower widens the range and hits every target in range. A target whose own melee skill
 * is ready counter-attacks through CrossCounter, which runs DoDamage back on the attacker.
 * DoDamage combines both ATK values with melee and dash bonuses and then broadcasts the hit
 * effect.
 */
using System.Linq;
using UnityEngine;

[SkillType(SkillType.格闘)]
public sealed partial class SkillMelee : ActiveSkill
{
	/// <summary>
	/// These are squared distances, compared with sqrDistance: ranges of 1, 1.5 and 2.5 units.
	/// </summary>
	const float SqrMeleeRange = 1f;
	const float SqrRampageRange = 2.25f;
	const float SqrMissingRange = 6.25f;

	float damageRate;
	float damageGuaranteed;
	GameObject fxPrefab;

	public event System.Action<PartyBehaviour> onAttack;

	public bool isMissingPower = false;
	public bool isTenkaMusou = false;

	protected override float chargeMax
	{
		get { return isRampage ? 3 : 20 - 5 * level; }
	}

	protected override void ChangeLevel(int newLevel)
	{
		this.damageRate = 1.2f + 0.3f * newLevel;
		this.damageGuaranteed = 10 + 20 * newLevel;
		this.fxPrefab = party.meleePrefab[newLevel - 1];
	}

	protected override void OnUpdate()
	{
		if (!party.isUnderControl) return;

		if (!isReady ||
			(
				!(party.dashSkill && party.dashSkill.isDashing) &&
				!party.isAttackable
			)
		)
		{
			return;
		}

		var sqrMeleeRange = isMissingPower ?
			SqrMissingRange :
			(isRampage ? SqrRampageRange : SqrMeleeRange);
		var targets = party.otherParties
			.Where(o =>
				o.sqrDistance <= sqrMeleeRange &&
				(o.party.teamID != party.teamID || party.autoAttack.isPanic) &&
				o.party.IsSelectable(party.teamID)
			)
			.Select(o => o.party);

		foreach (var t in targets)
		{
			DoDamage(t);

			if (t.meleeSkill && t.meleeSkill.isReady)
			{
				if (t.networkView.enabled)
				{
					UTG.NetworkUtility.RPC<int>(t, t.meleeSkill.CrossCounter, party.actorID);
				}
				else
				{
					t.meleeSkill.CrossCounter(party.actorID);
				}
			}

			// Without isMissingPower, the loop stops after the first target.
			if (!isMissingPower) break;
		}
	}

	void DoDamage(PartyBehaviour target)
	{
		var zombieFairy = target.GetComponent<BuffZombieFairy>();
		if (zombieFairy)
		{
			zombieFairy.Invoke(party);
		}
		else
		{
			if (isTenkaMusou)
			{
				var vec = target.position - party.position;
				if (vec.x == 0 && vec.z == 0)
				{
					vec = party.leaderCharRoot.transform.forward;
				}
				else
				{
					vec.Normalize();
				}

				target.KnockBack(vec * 5);
			}
			else if (isMissingPower)
			{
				target.KnockBack(Vector3.zero);
			}

			// Example at level 2 (guaranteed 50, rate 1.8) with ATK 40 against ATK 30: 50 + 40 +
			// (72 - 30) = 132; a dash plus a melee bonus of 10 gives ×1.35 = 178.2, rounded up to
			// 179.
			var dmg = damageGuaranteed + party.status.ATK + (party.status.ATK * damageRate - target.status.ATK);
			var dmgBonus = 1 + party.meleeDamageBonus * 0.01f;
			var isDashAttack = false;
			if (party.dashSkill && party.dashSkill.isDashing)
			{
				dmgBonus += 0.25f;
				isDashAttack = true;
			}

			target.Damage(party, Mathf.CeilToInt(dmg * dmgBonus), isDashAttack);

			var raiun = party.GetComponent<BuffRaiunKyokugyo>();
			if (raiun) target.AddBuff<DebuffRaiunKyokugyo>(party, party.GetCharIndex(raiun.casterChar), 1.5f);
		}

		// The effect is broadcast even when the zombie-fairy branch replaced the damage.
		UTG.NetworkUtility.RPC<int>(this, RPCMode.All, AttachMeleeEffect, target.actorID);
	}

	#region Network

	[UnityEngine.RPC]
	void CrossCounter(int actorID)
	{
		// The counter is skipped when the skill isn't ready or the party is frozen or attacking;
		// an unknown ID or an actor that isn't a party is ignored.
		if (!isReady || party.isFreezing || party.isAttacking) return;

		var target = BattleManager.instance.GetBattleActorByID(actorID) as PartyBehaviour;
		if (!target) return;

		DoDamage(target);
	}

	#endregion

	private void OnGameOver()
	{
		enabled = false;
	}
}
