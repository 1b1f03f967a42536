/*
 * Implements a boundary effect that, once per second, sweeps the other parties and gives those
 * within a squared radius of amount an effect. Allies get a buff and enemies a debuff, and the
 * effect is removed when a party leaves range or dies. Each subclass chooses its effect in
 * OnAction and gives the victim its own copy when the caster is under control. On teardown, a
 * subclass clears the effect from everyone before the base stops the boundary visual. The Maid
 * boundary also heals nearby allied outposts and only touches allies.
 */
using UnityEngine;
using System.Linq;

public abstract partial class BuffRitualBoundary : BuffBase {

    const float INTERVAL = 1f;

    /// <summary>
    /// Starting at 0 makes the first OnUpdate act at once; later calls act at most once per
    /// INTERVAL.
    /// </summary>
    float nextActionTime = 0f; // 次回 AoE Action 時間

    protected BattleManager batman { get; private set; }

    GameObject fx;

    protected abstract void OnAction ();

    protected BuffRitualBoundary() {
    }
    
    protected override void OnDestroy() {
        
        if(!BattleManager.exists) {
            return;
        }

        if (fx) {
            victimParty.RemoveFx(fx);
            // The particle system on the effect's first child is stopped and AutoDestroyParticle
            // is added, instead of destroying fx directly.
            fx.transform.GetChild(0).particleSystem.Stop();
            fx.AddComponent<AutoDestroyParticle>();
        }
    }

    protected void ApplyBuff<BuffT, DebuffT>(PartyBehaviour target)
        where BuffT : BuffBase
        where DebuffT : DebuffBase{

        // A party on the same team as the boundary's party gets BuffT, and any other party gets
        // DebuffT. The existence check keeps the once-per-second sweep from stacking copies, and
        // the -1 duration keeps the effect until ClearBuff removes it.
        if (target.teamID == victimParty.teamID) {
            var buff = target.GetComponent<BuffT>();
            if (!buff) {
                target.AddBuff<BuffT>(victimParty, 0, -1f);
            }
        }
        else {
            var debuff = target.GetComponent<DebuffT>();
            if (!debuff) {
                target.AddBuff<DebuffT>(victimParty, 0, -1f);
            }
        }
    }

    protected void ClearBuff<BuffT, DebuffT>(PartyBehaviour target)
        where BuffT : BuffBase
        where DebuffT : DebuffBase {

        // Mirrors ApplyBuff's team split, so the same call removes whichever of the pair that
        // target could have received.
        if(target.teamID == victimParty.teamID) {
            var buff = target.GetComponent<BuffT>();
            if (buff) {
                target.DismissBuff<BuffT>(buff);
            }
        }
        else {
            var debuff = target.GetComponent<DebuffT>();
            if (debuff) {
                target.DismissBuff<DebuffT>(debuff);
            }
        }
    }

    void OnUpdate() {
        if (BattleTime.time < nextActionTime) {
            return;
        }
        nextActionTime = BattleTime.time + INTERVAL;
        OnAction();
    }
    
}

public sealed class BuffMaidBoundary : BuffRitualBoundary {
	public BuffMaidBoundary () {
		}
		protected override void OnInitialize () {
			base.OnInitialize ();
			if (caster.isUnderControl) {
				victim.AddBuff<BuffMaidsModesty>(victimParty, 0, -1f);
			}
		}

		protected override void OnAction () {
			// amount is compared with squared distances, so 25 covers 5 units. Every living
			// outpost of the victim's team in range gains 3 health per tick.
			foreach (var outpost in batman.AllOutposts(victim.teamID).Where(o=>o.isAlive && (o.position - victim.position).sqrMagnitude <= amount)) {
				outpost.Heal (null, 3, false);
			}
			// Only allied parties that are not dead are visited. Each one in range gets a single
			// BuffMaidsModesty, and each one out of range loses it.
			foreach (var p in victimParty.otherParties.Where(o=>!o.party.isDead && o.party.teamID == victim.teamID)) {
				var debuff = p.party.GetComponent<BuffMaidsModesty>();
				if (p.sqrDistance <= amount && p.party.isAlive) {
					// 範囲内
					if (!debuff) {
						p.party.AddBuff<BuffMaidsModesty> (victimParty, 0, -1f);
					}
				} else {
					// 範囲外
					if (debuff) {
						p.party.DismissBuff<BuffMaidsModesty>(debuff);
					}
				}
			}
		}

		protected override void OnDestroy() {
        
			if (!BattleManager.exists) {
				return;
			}
			// Teardown runs only on the controlling side, matching where OnInitialize added the
			// victim's own buff. It clears the buff from allies first, then from the victim.
			if (caster.isUnderControl) {
				foreach (var p in victimParty.otherParties.Where(o=>o.party.teamID == victim.teamID).Select(o=>o.party)) {
					var debuff = p.GetComponent<BuffMaidsModesty> ();
					if (debuff) {
					p.DismissBuff<BuffMaidsModesty>(debuff);
					}
				}
				var buff = victim.GetComponent<BuffMaidsModesty>();
				if (buff) {
				victim.DismissBuff<BuffMaidsModesty>(buff);
				}
			}
			base.OnDestroy();
		}
    
    }

public sealed class BuffColdsnapBoundary : BuffRitualBoundary {
	public BuffColdsnapBoundary () {
		}
		protected override void OnInitialize () {
			base.OnInitialize ();
			if (caster.isUnderControl) {
				victim.AddBuff<BuffColdsnap>(victimParty, 0, -1f);
			}
		}

		protected override void OnAction () {
			// Allies and enemies alike are visited, and ApplyBuff and ClearBuff pick the buff or
			// the debuff by team.
			foreach (var p in victimParty.otherParties) {
				if (p.sqrDistance <= amount && p.party.isAlive) {
					// 範囲内
					ApplyBuff<BuffColdsnap, DebuffColdsnap>(p.party);
				} else {
					// 範囲外
					ClearBuff<BuffColdsnap, DebuffColdsnap>(p.party);
				}
			}
		}

		protected override void OnDestroy() {
        
			if (!BattleManager.exists) {
				return;
			}
			if (caster.isUnderControl) {
				// Clears every other party's Coldsnap buff or debuff, then the victim's own,
				// before the base stops the effect.
				foreach (var p in victimParty.otherParties)  {
					ClearBuff<BuffColdsnap, DebuffColdsnap>(p.party);
				}
				var buff = victim.GetComponent<BuffColdsnap>();
				if (buff) {
				victim.DismissBuff<BuffColdsnap>(buff);
				}
			}
			base.OnDestroy();
		}
    
    }


public sealed class BuffSizuhaBoundary : BuffRitualBoundary {
	public BuffSizuhaBoundary () {
		}
		protected override void OnInitialize () {
			base.OnInitialize ();
			if (caster.isUnderControl) {
				victim.AddBuff<BuffSizuha>(victimParty, 0, -1f);
			}
		}

		protected override void OnAction () {
			// Runs the same sweep as the Coldsnap boundary, using the Sizuha pair.
			foreach (var p in victimParty.otherParties) {
				if (p.sqrDistance <= amount && p.party.isAlive) {
					// 範囲内
					ApplyBuff<BuffSizuha, DebuffSizuha>(p.party);
				} else {
					// 範囲外
					ClearBuff<BuffSizuha, DebuffSizuha>(p.party);
				}
			}
		}

		protected override void OnDestroy() {
        
			if (!BattleManager.exists) {
				return;
			}
			if (caster.isUnderControl) {
				foreach (var p in victimParty.otherParties)  {
					ClearBuff<BuffSizuha, DebuffSizuha>(p.party);
				}
				var buff = victim.GetComponent<BuffSizuha>();
				if (buff) {
				victim.DismissBuff<BuffSizuha>(buff);
				}
			}
			base.OnDestroy();
		}
    
    }

public sealed class BuffMinoriBoundary : BuffRitualBoundary {
	public BuffMinoriBoundary () {
		}
		protected override void OnInitialize () {
			base.OnInitialize ();
			if (caster.isUnderControl) {
				victim.AddBuff<BuffMinori>(victimParty, 0, -1f);
			}
		}

		protected override void OnAction () {
			// Runs the same sweep with the Minori pair, so allies in range get BuffMinori's
			// regeneration.
			foreach (var p in victimParty.otherParties) {
				if (p.sqrDistance <= amount && p.party.isAlive) {
					// 範囲内
					ApplyBuff<BuffMinori, DebuffMinori>(p.party);
				} else {
					// 範囲外
					ClearBuff<BuffMinori, DebuffMinori>(p.party);
				}
			}
		}

		protected override void OnDestroy() {
        
			if (!BattleManager.exists) {
				return;
			}
			if (caster.isUnderControl) {
				foreach (var p in victimParty.otherParties)  {
				ClearBuff<BuffMinori, DebuffMinori>(p.party);
				}
				var buff = victim.GetComponent<BuffMinori>();
				if (buff) {
				victim.DismissBuff<BuffMinori>(buff);
				}
			}
			base.OnDestroy();
		}
    
    }
