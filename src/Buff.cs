/*
 * Defines the concrete buff effects. Each OnInitialize adds stat bonuses, effects or update
 * handlers to the victim, and the matching OnDestroy subtracts the same values, so both sides must
 * change together. Classes deriving from Buff call base.OnInitialize first to start the party's
 * shared buff effect, and base.OnDestroy last to stop it. Many removals return early when
 * BattleManager no longer exists, which skips both the stat rollback and the base cleanup. Timed
 * behaviour hooks onUpdate and compares against BattleTime.time, so it halts during a pause.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Buffs deriving from this share victimParty.buffFx: the effect starts with each buff and stops
/// only when IsExistOther&lt;Buff&gt;() finds none left.
/// </summary>
public abstract class Buff : BuffBase {
    protected Buff()
        : base()
    {}

    protected override void OnInitialize() {
        // The effect is skipped when the victim has no party.
        if (victimParty != null)
        {
            victimParty.buffFx.Play();
        }
    }

    protected override void OnDestroy() {
        // Stopping only when no other Buff remains keeps one expiring buff from hiding the effect
        // of those still active.
        if (victimParty != null && !IsExistOther<Buff>())
        {
            victimParty.buffFx.Stop();
        }
    }
}

// 攻撃力強化バフ
public sealed class BuffATK : Buff {
    public BuffATK()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        // amount is added here and the same amount is subtracted in OnDestroy, so it must not
        // change while the buff is active. NotifyStatusUpdate follows so listeners see the new
        // ATK.
        victim.status.extraATK += amount;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        // With no battle left, removal skips the rollback and the base cleanup entirely.
        if (!BattleManager.exists) return;

        victim.status.extraATK -= amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

// 知力強化バフ
public sealed class BuffINT : Buff {
    public BuffINT()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraINT += amount;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraINT -= amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

// 射程強化バフ
public sealed class BuffRNG : Buff {
    public BuffRNG()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraRNG += amount;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraRNG -= amount;

        base.OnDestroy();
    }
}

// 速度強化バフ
public sealed class BuffSPD : Buff {
    public BuffSPD()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraSPD += amount;
    }

    protected override void OnDestroy() {
        victim.status.extraSPD -= amount;

        base.OnDestroy();
    }
}

// ダメージ吸収バフ
public sealed class BuffAbsorb : Buff {
    public BuffAbsorb()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.damageAbsorb += amount;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.damageAbsorb -= amount;

        base.OnDestroy();
    }
}

// クリティカル率強化バフ
public sealed class BuffCritical : Buff {
    public BuffCritical()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraCriticalChance += amount;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraCriticalChance -= amount;

        base.OnDestroy();
    }
}

/// <summary>
/// Barrier on an outpost: 70 absorb and the barrier fx; the add and the remove must stay equal.
/// </summary>
public sealed class BuffDaikekkai : BuffBase {
    /// <summary>
    /// Barrier effect attached to the victim; destroyed on removal if it still exists.
    /// </summary>
    private GameObject fx;

    public BuffDaikekkai()
        : base()
    {}

    /// <summary>
    /// Derives from BuffBase directly, so the shared effect started by Buff is not used here.
    /// </summary>
    protected override void OnInitialize() {
        victim.status.damageAbsorb += 70;

        // Spawned at the victim and parented to its transform so it moves with it.
        fx = (GameObject)Instantiate(casterChar.specaFx[0], victim.position, Quaternion.identity);
        fx.transform.SetParent(victim.transform);
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.damageAbsorb -= 70;

        if (fx) Destroy(fx);
    }
}

public sealed class BuffKaritekuZe : Buff {
    public BuffKaritekuZe()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        // Fixed values that ignore amount; removal subtracts the same literals.
        victim.status.extraATK += 10;
        victim.status.extraSPD += 2;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 10;
        victim.status.extraSPD -= 2;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffAsondeUp : Buff {
    public BuffAsondeUp()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 35;
        victim.status.damageAbsorb += 33;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 35;
        victim.status.damageAbsorb -= 33;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffColdsnap : Buff {
    public BuffColdsnap()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.damageAbsorb += 40;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.damageAbsorb -= 40;

        base.OnDestroy();
    }
}

public sealed class BuffChenDash : Buff {
    public BuffChenDash()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraSPD += 3;
        victim.status.extraGrazeChance += 40;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraSPD -= 3;
        victim.status.extraGrazeChance -= 40;

        base.OnDestroy();
    }
}

public sealed class BuffDanmakuKekkai : BuffBase {
    /// <summary>
    /// Seconds between ticks, and also the length of the slow each tick applies, so the slow is
    /// renewed while targets stay in range.
    /// </summary>
    private const float AttackInterval = 1.5f;

    private GameObject fx;
    private float nextAttackTime;
    /// <summary>
    /// Alternates 1, 0, 1, 0 on each tick that reaches it, so the sound plays on every second such
    /// tick.
    /// </summary>
    private int seSwitch;

    public BuffDanmakuKekkai()
        : base()
    {}

    protected override void OnInitialize() {
        victim.status.damageAbsorb += 50;

        fx = (GameObject)Instantiate(casterChar.specaFx[0]);
        victimParty.AddFx(fx, true);

        // The first tick comes one interval after the barrier starts.
        nextAttackTime = BattleTime.time + AttackInterval;
        onUpdate += OnUpdate;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        // The 50 absorb added in OnInitialize; keep the two values equal.
        victim.status.damageAbsorb -= 50;

        if (fx) {
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }

        // Removal also resets the caster's spell card cooldown to zero.
        casterChar.speca.SetCooldownTime(0.0f);
    }

    private void OnUpdate() {
        if (BattleTime.time < nextAttackTime) return;
        // The timer advances before the base check, so ticks spent in the base are skipped rather
        // than queued.
        nextAttackTime = BattleTime.time + AttackInterval;

        if (victimParty.isInBase) return;

        seSwitch = (seSwitch + 1) % 2;
        if (seSwitch == 0) {
            SoundManager.PlaySE(fx.audio.clip);
        }

        // Only the client where caster.isUnderControl holds applies the slow and the damage; other
        // clients only play the sound.
        if (caster.isUnderControl) {
            // Squared range is compared with sqrDistance to avoid a square root; for example,
            // range 10 gives 100.
            float sqrAttackRange = Mathf.Pow(victim.status.attackRange, 2);

            var targetActors = victim.otherParties
                .Where(o => o.party.teamID != victim.teamID && o.party.IsSelectable(victim.teamID) && o.sqrDistance < sqrAttackRange)
                .Select(o => o.party);

            foreach (var target in targetActors) {
                // Each target gets DebuffSPD with amount 3 for 1.5 s, then 50 damage.
                target.AddBuff<DebuffSPD>(victimParty, 3, AttackInterval);

                target.Damage(victimParty, 50, false);
            }
        }
    }
}

public sealed class BuffOmoikane : Buff {
    public BuffOmoikane()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraINT += 3;
        victim.status.extraGrazeChance += 25;
        // The spell card cost of both characters drops by 2 and is added back in OnDestroy.
        victimParty.leaderChar.speca.cost -= 2;
        victimParty.fellowChar.speca.cost -= 2;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraINT -= 3;
        victim.status.extraGrazeChance -= 25;
        victimParty.leaderChar.speca.cost += 2;
        victimParty.fellowChar.speca.cost += 2;
        victim.NotifyStatusUpdate();

        base.OnDestroy();

        // After the costs are restored, the HUD is refreshed only when the victim is on the owner
        // team and is the controller's focused party.
        var battleManager = BattleManager.instance;

        // 既にある使用コストを更新する
        if (battleManager.battleData.IsOwnerTeam(victim.teamID)) {
            var controller = FindObjectOfType<ControllerBase>();
            if (controller) {
                var focusedParty = controller.focusedActor as PartyBehaviour;
                if (focusedParty && focusedParty == victimParty) {
                    battleManager.hud.SetSpecaCost(focusedParty.leaderChar.specaCost);
                }
            }
        }
    }
}

public sealed class BuffAmenouzume : Buff {
    /// <summary>
    /// Delay before the Amaterasu caster buff is added, and also that buff's duration.
    /// </summary>
    private const float AmaterasuTime = 12.0f;

    private float startTime;

    public BuffAmenouzume()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraSPD += 1;
        victim.status.extraGrazeChance += 30;

        startTime = BattleTime.time;

        // The countdown runs only on the controlling client, and only when the caster is Yorihime.
        if (caster.isUnderControl && casterChar.status.charID.type == CharType.Yorihime) {
            onUpdate += OnUpdate;
        }
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraSPD -= 1;
        victim.status.extraGrazeChance -= 30;

        // This local shadows the caster field; it is the caster buff component that OnUpdate may
        // have added, and it is dismissed along with this buff.
        var caster = victim.GetComponent<BuffAmaterasuCaster>();
        if (caster) {
            caster.Dismiss();
        }

        base.OnDestroy();
    }

    private void OnUpdate() {
        if (BattleTime.time - startTime >= AmaterasuTime) {
            // Unsubscribes first so the caster buff is added once. Example: a buff started at 30 s
            // adds it on the first update at or after 42 s.
            onUpdate -= OnUpdate;

            // The caster character's index travels to the new buff as its amount.
            victim.AddBuff<BuffAmaterasuCaster>(caster, caster.GetCharIndex(casterChar), AmaterasuTime);
        }
    }
}

// キャラクターの特技を天照キャラにするバフ、天岩戸用
// @target victim, @buff amount, 使用するキャラのインデックス
public sealed class BuffAmaterasuCaster : UberBuff {
    private BattleChar actualCasterChar;

    public BuffAmaterasuCaster()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        // Here amount is a character index, not a stat value.
        actualCasterChar = caster.GetCharByIndex(amount);
        // SwapSpeca runs once here and once in OnDestroy, so the second call undoes the first; the
        // two calls must stay paired.
        actualCasterChar.SwapSpeca();

        SoundManager.PlaySE(actualCasterChar.specaFx[1].audio.clip);
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        actualCasterChar.SwapSpeca();

        base.OnDestroy();
    }
}

// 天照(照天神)バフ
// 自キャラの回避率を上昇させる
public sealed class BuffAmaterasu : Buff {
    public BuffAmaterasu()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraGrazeChance += 50;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraGrazeChance -= 50;

        base.OnDestroy();
    }
}

public sealed class BuffMoonRabit : Buff {
    public BuffMoonRabit()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 5;
        victim.status.extraINT += 5;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 5;
        victim.status.extraINT -= 5;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffRapidShot : Buff {
    public BuffRapidShot()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraSPD += 3;
        // The interval is scaled, not offset, so stacked buffs compose; removal divides by the
        // same factor, taking 1.0 to 0.6 and back to 1.0 within float rounding.
        victim.status.fireIntervalRate *= 0.6f;
        victim.status.extraGrazeChance += 35;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraSPD -= 3;
        victim.status.fireIntervalRate /= 0.6f;
        victim.status.extraGrazeChance -= 35;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffHydroCamoUp : Buff {
    public BuffHydroCamoUp()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        // Each bonus scales with amount, rounded up per step. Example amount 7: ATK +4, RNG +2,
        // SPD +1, absorb +20, melee +33.
        victim.status.extraATK += 1 * Mathf.CeilToInt(amount / 2.0f);
        victim.status.extraRNG += 1 * Mathf.CeilToInt(amount / 5.0f);
        victim.status.extraSPD += 1 * Mathf.CeilToInt(amount / 10.0f);
        victim.status.damageAbsorb += 20 * Mathf.CeilToInt(amount / 10.0f);
        victimParty.meleeDamageBonus += 33 * Mathf.CeilToInt(amount / 10.0f);
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        // Recomputed from amount, so amount must be unchanged since OnInitialize; amount 0 gives
        // zeros at both ends.
        victim.status.extraATK -= 1 * Mathf.CeilToInt(amount / 2.0f);
        victim.status.extraRNG -= 1 * Mathf.CeilToInt(amount / 5.0f);
        victim.status.extraSPD -= 1 * Mathf.CeilToInt(amount / 10.0f);
        victim.status.damageAbsorb -= 20 * Mathf.CeilToInt(amount / 10.0f);
        victimParty.meleeDamageBonus -= 33 * Mathf.CeilToInt(amount / 10.0f);
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffRabiesBite : Buff {
    public BuffRabiesBite()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 12;
        victim.status.extraSPD += 3;
        victimParty.meleeDamageBonus += 25;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 12;
        victim.status.extraSPD -= 3;
        victimParty.meleeDamageBonus -= 25;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffEleckiter : Buff {
    public BuffEleckiter()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 10;
        victim.status.extraSPD += 3;
        victim.status.fireIntervalRate *= 0.75f;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 10;
        victim.status.extraSPD -= 3;
        victim.status.fireIntervalRate /= 0.75f;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffRaiunKyokugyo : Buff {
    private GameObject fx;

    public BuffRaiunKyokugyo()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 10;
        victim.NotifyStatusUpdate();

        // Rampage is toggled only when the party has a melee skill, and removal turns it off
        // again.
        if (victimParty.meleeSkill) {
            victimParty.meleeSkill.Rampage(true);
        }

        fx = (GameObject)Instantiate(casterChar.specaFx[0]);
        victimParty.AddFx(fx, true);
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 10;
        victim.NotifyStatusUpdate();

        if (victimParty.meleeSkill) {
            victimParty.meleeSkill.Rampage(false);
        }

        base.OnDestroy();

        // On removal the effect's particle system is stopped here rather than destroyed.
        if (fx) {
            victimParty.RemoveFx(fx);
            fx.GetComponentInChildren<ParticleSystem>().Stop();
        }
    }
}

public sealed class BuffSizuha : Buff {
    public BuffSizuha()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraGrazeChance += 33;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraGrazeChance -= 33;

        base.OnDestroy();
    }
}

public sealed class BuffGensokyoEngi : Buff {
    private const float UpdateInterval = 1.0f;
    /// <summary>
    /// About 0.0357 power per second, so 14 s of updates add 0.5.
    /// </summary>
    private const float PowerGain = 0.5f/14;

    private GameObject fxPrefab;
    private float nextUpdateTime;

    public BuffGensokyoEngi()
        : base()
    {}

    protected override void OnInitialize() {
        ExceptOther<BuffGensokyoEngi>();

        base.OnInitialize();

        fxPrefab = casterChar.specaFx[1];

        // The periodic gain runs only on the controlling client, starting one second after the
        // buff begins.
        if (caster.isUnderControl) {
            nextUpdateTime = BattleTime.time + UpdateInterval;
            onUpdate += OnUpdate;
        }
    }

    private void OnUpdate() {
        if (BattleTime.time < nextUpdateTime) return;

        // The next update is measured from the current time, so a late frame delays later gains
        // instead of catching up.
        nextUpdateTime = BattleTime.time + UpdateInterval;
        BattleManager.instance.AddSpecaPower(caster.teamID, PowerGain);
    }

    /// <summary>
    /// Another character cast a spell card: the holder records it and gains half its cost.
    /// </summary>
    public void Invoke(int specaCost) {
        // Every client spawns the effect at the victim, and AutoDestroyParticle removes it when it
        // ends.
        var fx = (GameObject)Instantiate(fxPrefab, victim.position, Quaternion.identity);
        fx.AddComponent<AutoDestroyParticle>();

        // Only the controlling client adds power; for example, a cost of 6 adds 3.
        if (caster.isUnderControl) {
            BattleManager.instance.AddSpecaPower(caster.teamID, specaCost * 0.5f);
        }
    }
}

// 全体攻撃バフ
public abstract class BuffAttackAll : UberBuff {
    /// <summary>
    /// Effect taken from specaFx[1], played by the AttackAll RPC and removed in OnDestroy.
    /// </summary>
    private GameObject fx;

    protected BuffAttackAll()
        : base()
    {}

    /// <summary>
    /// isCritical arrives by value, so a change made by CalcDamage through ref affects only this
    /// target's attack; each target starts from the coroutine's flag.
    /// </summary>
    protected virtual void AttackParty(PartyBehaviour target, bool isCritical) {
        int damage = target.CalcDamage(victimParty, ref isCritical);
        victimParty.Attack(target, damage, isCritical);
    }

    /// <summary>
    /// Outposts take no effect by default; BuffElixir overrides this.
    /// </summary>
    protected virtual void AttackOutpost(OutpostBehaviour target) {}

    protected override void OnInitialize() {
        base.OnInitialize();

        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        if (fx) {
            victimParty.RemoveFx(fx);
            // A living victim's effect finishes and destroys itself through AutoDestroyParticle;
            // otherwise it is destroyed at once.
            if (victim.isAlive) {
                fx.AddComponent<AutoDestroyParticle>();
            }
            else {
                Destroy(fx);
            }
        }

        base.OnDestroy();
    }

    public IEnumerator AttackCoroutine(bool isCritical) {
        // Every client is told to play the effect before the fire delay begins.
        JALDADOR.NetworkUtility.RPC(this, RPCMode.All, AttackAll);

        float fireTime = BattleTime.time + 1.25f;      // 1.25: 稼働1フレーム目まで先行入力可能
        // Waits 1.25 s of battle time and keeps waiting while the party is freezing; a pause also
        // stops BattleTime itself.
        while (BattleTime.time < fireTime || victimParty.isFreezing) {
            if (!victim || !victim.isAlive) yield break;  // バフ効果中に死んだら攻撃をキャンセル（爆発やなんやで死ぬ可能性があるので）

            yield return null;
        }

        // Range and position come from the victim at fire time, not at cast time.
        var target = victim;

        float sqrAttackRange = Mathf.Pow(target.status.attackRange, 2);

        // Creatures are excluded, and only selectable actors of other teams inside attack range
        // are hit.
        var targets = BattleManager.instance.allActors
            .Where(a => !(a is CreatureBehaviour) && a.teamID != target.teamID && a.IsSelectable(target.teamID) && (a.position - target.position).sqrMagnitude < sqrAttackRange);
        foreach (var t in targets) {
            if (t is PartyBehaviour) {
                AttackParty(t as PartyBehaviour, isCritical);
            }
            else if (t is OutpostBehaviour) {
                AttackOutpost(t as OutpostBehaviour);
            }
        }
    }

    [RPC]
    private void AttackAll() {
        float delay = 0;
        // delay ends up as the startDelay of the last particle system visited; with none, it stays
        // 0.
        foreach (var ps in fx.GetComponentsInChildren<ParticleSystem>()) {
            delay = ps.startDelay;
            ps.Play();
        }

        StartCoroutine(SECoroutine(delay));
    }

    private IEnumerator SECoroutine(float fxStartTime) {
        float fireTime = BattleTime.time + fxStartTime;

        // Uses the same wait rules as the attack, so the sound follows the effect and is dropped
        // if the victim dies.
        while (BattleTime.time < fireTime || victimParty.isFreezing) {
            if (!victim || !victim.isAlive) yield break;

            yield return null;
        }

        SoundManager.PlaySE(fx.audio.clip);
    }
}

public sealed class BuffExpert : BuffAttackAll {
    public BuffExpert()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 10;
        victim.status.extraGrazeChance += 25;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 10;
        victim.status.extraGrazeChance -= 25;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class BuffElixir : BuffAttackAll {
    public BuffElixir()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 15;
        victim.status.extraINT += 15;
        victim.status.extraRNG += 5;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 15;
        victim.status.extraINT -= 15;
        victim.status.extraRNG -= 5;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }

    protected override void AttackOutpost(OutpostBehaviour target) {
        // Outposts in range take a flat 20 damage from this buff's area attack.
        target.Damage(victim, 20, false);
    }
}

public sealed class BuffInfraredMoon : BuffAttackAll {
    public BuffInfraredMoon()
        : base()
    {}

    /// <summary>
    /// Each attack by the victim's party binds its target for 1 s.
    /// </summary>
    private void OnAttack(PartyBehaviour attacker, PartyBehaviour target, int damage, bool crit) {
        target.AddBuff<DebuffBind>(caster, 0, 1.0f);
    }

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraATK += 12;
        victim.status.extraRNG += 10;
        victim.status.extraCriticalChance += 45;
        victim.NotifyStatusUpdate();

        // Subscribed here and removed in OnDestroy, so the pair must stay balanced or the bind
        // outlives the buff.
        victimParty.onAttack += OnAttack;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraATK -= 12;
        victim.status.extraRNG -= 10;
        victim.status.extraCriticalChance -= 45;
        victim.NotifyStatusUpdate();

        victimParty.onAttack -= OnAttack;

        base.OnDestroy();
    }
}

public sealed class BuffInvoluntaryBullet : BuffAttackAll {
    private const float UpdateInterval = 3.0f;      // 挑発更新インターバル

    private PartyBehaviour lastAutoAttackTarget;  // 直前に認識されていた自動攻撃対象
    private float nextUpdateTime;

    public BuffInvoluntaryBullet()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        lastAutoAttackTarget = victimParty.autoAttack.target;   // 現在の自動攻撃対象を記録

        victim.status.extraRNG += 3;
        victim.NotifyStatusUpdate();

        // Cloaking starts here, and OnDestroy ends it only when no BuffCloak remains.
        victimParty.BeginCloak();

        UpdateTauntTarget();
        onUpdate += OnUpdate;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraRNG -= 3;
        victim.NotifyStatusUpdate();

        victimParty.autoAttack.target = lastAutoAttackTarget;   // 記録しておいた、直前に認識されていた自動攻撃対象を復帰する

        // Cloak and taunt end only if IsExistOther finds no BuffCloak or DebuffTaunt still relying
        // on them.
        if (!IsExistOther<BuffCloak>()) victimParty.EndCloak();
        if (!IsExistOther<DebuffTaunt>()) victimParty.EndTaunt();

        base.OnDestroy();
    }

    private void OnUpdate() {
        if (BattleTime.time < nextUpdateTime) return;

        UpdateTauntTarget();
    }

    private void UpdateTauntTarget() {
        // The timer is reset inside this method, so the initial call from OnInitialize also
        // schedules the first refresh 3 s later.
        nextUpdateTime = BattleTime.time + UpdateInterval;

        // Picks the first other-team party in otherParties, with no range or selectable filter; if
        // there is none, the current target and taunt are left as they are.
        var targets = victim.otherParties
            .Where(o => o.party.teamID != victim.teamID)
            .Select(o => o.party);
        PartyBehaviour target = targets.FirstOrDefault();
        if (target) {
            victimParty.autoAttack.target = target;
            victimParty.BeginTaunt(target);
        }
    }
}

public abstract class BuffCloak : BuffBase {
    protected BuffCloak()
        : base()
    {}

    /// <summary>
    /// Every BuffCloak starts cloaking, and only the last one removed ends it.
    /// </summary>
    protected override void OnInitialize() {
        victimParty.BeginCloak();
    }

    protected override void OnDestroy() {
        if (!IsExistOther<BuffCloak>()) victimParty.EndCloak();
    }
}

public sealed class BuffVisionary : BuffCloak {
    public BuffVisionary()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.extraGrazeChance += 45;
        victim.status.extraCriticalChance += 28;
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.extraGrazeChance -= 45;
        victim.status.extraCriticalChance -= 28;

        base.OnDestroy();
    }
}

public sealed class BuffSensensange : BuffCloak {
    public BuffSensensange()
        : base()
    {}

    protected override void OnInitialize() {
        base.OnInitialize();

        victim.status.fireIntervalRate *= 0.75f;

        if (victimParty.meleeSkill) {
            // Sets isMissingPower and rampage on the melee skill, when the party has one.
            victimParty.meleeSkill.isMissingPower = true;
            victimParty.meleeSkill.Rampage(true);
        }
    }

    protected override void OnDestroy() {
        if (!BattleManager.exists) return;

        victim.status.fireIntervalRate /= 0.75f;

        if (victimParty.meleeSkill) {
            // isMissingPower stays on while a BuffMissingPower still needs it, but rampage is
            // switched off regardless.
            if (!IsExistOther<BuffMissingPower>()) {
                victimParty.meleeSkill.isMissingPower = false;
            }
            victimParty.meleeSkill.Rampage(false);
        }

        base.OnDestroy();
    }
}
