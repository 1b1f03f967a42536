/*
 * Runs one party's timed siege on an outpost. Initialize must set target before the first frame,
 * because Start and Update both read it; it also takes the party's exclusive state and stops both
 * characters' moving animation. The Start coroutine then fills a charge each battle frame and
 * keeps auto-attack and skills suppressed. On a full charge it either breaks the outpost's iron
 * wall or damages it. isDone is set when a controlled party loses control or range, or half a
 * second after the charge completes.
 */
using UnityEngine;
using System.Collections;

public sealed class BattleCharSiege : ExclusiveBattleCharState {
	
	private const float SiegeChargeMax = 5.0f;
	
	private OutpostBehaviour target;
	private float charged = 0.0f;
	
	public bool isDone {
		get ; private set;
	}
	public float chargedRatio {
		get { return charged / SiegeChargeMax; }
	}
	public void Initialize(OutpostBehaviour target) {
		this.target = target;
		
		target.Siege();
		
		party.AssignExclusiveState(this);
		party.leaderChar.mainAnimator.SetBool("moving", false);
		party.fellowChar.mainAnimator.SetBool("moving", false);
	}
	
	public override void ExitState() {
		party.partyHP.SetSiegeGauge(0.0f);
		if (currentChar && currentChar.mainAnimator) {
			currentChar.mainAnimator.Play("wait");
			currentChar.mainAnimator.SetFloat("charge", 0.0f);
		}
		DestroyImmediate(this);
	}
	public void Disturb(float amount) {
		// amount is a fraction of a full charge: 0.2 removes 1.0 of the 5.0 maximum, and the
		// result never drops below zero.
		charged = Mathf.Max(0.0f, charged - SiegeChargeMax * amount);
	}
	
	private IEnumerator Start() {
		if (currentChar) {
			currentChar.mainAnimator.SetTrigger("siege");
		}
		while (true) {
			if (party.isUnderControl && (!party.isControllable || !party.followState.isInRange)) {
				isDone = true; yield break;
			}
			party.Reveal();
			party.autoAttack.Reset();
			foreach (ActiveSkill skill in party.GetComponents<ActiveSkill>()) {
				skill.Exhaust();
			}
			if (charged < SiegeChargeMax) {
				float dt = target.isProtected ? BattleTime.deltaTime * 0.5f : BattleTime.deltaTime;
				// The bonus is a percentage. With siegeSpeedBonus 20, a 0.1 s frame gives 0.12; a
				// protected target halves it first, to 0.05, then 0.06.
				dt += dt * (party.siegeSpeedBonus / 100.0f);
				charged = Mathf.Clamp(charged + dt, 0.0f, SiegeChargeMax);
				float chargedRatio = this.chargedRatio;
				party.partyHP.SetSiegeGauge(chargedRatio);
				if (currentChar) {
					currentChar.mainAnimator.SetFloat("charge", chargedRatio);
				}
			} else {
				party.partyHP.SetSiegeGauge(1.0f);
				if (party.isUnderControl) {
					if (target.ironwall > 0) {
						target.BreakIronWall();
					} else {
						bool isCritical = false;
						target.Damage(party, target.CalcDamage(party, ref isCritical), isCritical);
					}
				}
				break;
			}
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		isDone = true;
	}
	private void Update() {
		target.Siege();
	}
}
