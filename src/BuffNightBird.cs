/*
 * Adds 100 damage absorb, a spawned effect and hidden fellows on top of the attack block. While
 * the caster is under control, it bites every selectable enemy party within one unit every 1.5
 * seconds for 20 damage, healing itself 20 per bite. An RPC plays the bite on all clients.
 */
using UnityEngine;
using System.Linq;
using JALDADOR;

public sealed class BuffNightBird : BuffDontAttack {
    const float AttackInterval = 1.5f;

    SpecaFxNightBird fx;
    float nextAttackTime;

    public BuffNightBird () {
    }
    protected override void OnInitialize () {
        base.OnInitialize ();

        victim.status.damageAbsorb += 100;
        
        fx = Utils.Instantiate<SpecaFxNightBird> (casterChar.specaFx [0]);
    
        victimParty.AddFx (fx.gameObject, true);
        SoundManager.PlaySE (fx.startSE);

        victimParty.HideFellow (true);
        
        nextAttackTime = BattleTime.time + AttackInterval;
        if (caster.isUnderControl) {
            onUpdate += OnUpdate;
        }
    }
    protected override void OnDestroy () {
        if (!BattleManager.exists) {
            return;
        }
        
        victim.status.damageAbsorb -= 100;

        if (fx && fx.gameObject) {
            victimParty.RemoveFx (fx.gameObject);
            Destroy (fx.gameObject);
        }

        victimParty.HideFellow (false);

        base.OnDestroy ();
    }
    private void OnUpdate () {
        
        if (BattleTime.time < nextAttackTime) {
            return;
        }
        
        int count = 0;
        foreach (var p in victimParty.otherParties.Where(o=>o.party.teamID != victim.teamID && o.party.IsSelectable(victim.teamID) && o.sqrDistance <= 1f).Select(o=>o.party)) {
            count++;
            p.Damage (victim, 20, false);
        }
        // The timer resets only after a bite lands, so with nobody in reach the check repeats
        // every frame and the next enemy to enter is bitten at once. Three targets heal 60.
        if (count > 0) {
            nextAttackTime = BattleTime.time + AttackInterval;
            // 吸血
            victim.Heal (victim, 20 * count, false);
            this.RPC(RPCMode.All, NightBirdAttack);
        }
    }

    [RPC]
    private void NightBirdAttack() {
        fx.biteFx.Play();
        SoundManager.PlaySE(fx.biteSE);
    }
}
