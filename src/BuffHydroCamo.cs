/*
 * Cloaks the caster with a melee damage bonus that starts at 100 and grows by 20 per second. While
 * cloaked, the caster's melee skill is readied and dontAttack is set. A melee hit or a reveal ends
 * the cloak early. When the cloak ends that way or by running out, the caster gets a follow-up
 * boost sized by how much the bonus grew.
 */
using UnityEngine;

public sealed class BuffHydroCamo : BuffCloak {
    const int BoostStart = 100;
    const int BoostParSec = 20;
    
    float fValue;
    int bonus;
    bool endByMySelf;

    public BuffHydroCamo() {
    }
    protected override void OnInitialize() {
        
        base.OnInitialize ();

        fValue = bonus = BoostStart;

        // 攻撃ボーナスを付与
        caster.meleeDamageBonus += bonus;

        // 格闘を構える
        if (caster.meleeSkill) {
            caster.meleeSkill.onAttack += OnAttack;
            caster.meleeSkill.Ready ();
        }
        // 迷彩を解除したら攻撃ボーナス解除
        caster.onReveal += OnReveal;
        
        // カーソル攻撃は不可能    
        caster.dontAttack = true;

        onUpdate += OnUpdate;
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        if(!IsExistOther<BuffDontAttack>() && !IsExistOther<BuffMissingPower>()) {
            caster.dontAttack = false;
        }

        caster.meleeDamageBonus -= bonus;
        
        if(caster.meleeSkill) {
            caster.meleeSkill.onAttack -= OnAttack;
        }
        
        caster.onReveal -= OnReveal;
        
        base.OnDestroy();

        if (caster.isUnderControl && !victim.isDead) {
            // The boost applies only on the controlling side while the victim lives, and only when
            // the timer ran out or an attack or reveal ended the cloak. For example, bonus 160
            // gives level (160-100)/20 = 3 for 20 seconds.
            if (!isDispeled || endByMySelf) {
                int duration = BoostParSec;
                caster.AddBuff<BuffHydroCamoUp>(caster,
                    (bonus - BoostStart) / BoostParSec, duration);
                casterChar.speca.SetCooldownTime(duration);
            }
        }
    }
    void OnAttack(PartyBehaviour target) {
        endByMySelf = true;
        Dismiss();
    }
    void OnReveal() {
        endByMySelf = true;
        Dismiss();
    }
    void OnUpdate() {
        fValue += BattleTime.deltaTime*BoostParSec;
        int iValue = Mathf.FloorToInt(fValue);
        // fValue keeps the fractional growth, and only whole steps are added, so OnDestroy can
        // remove the full bonus in one subtraction. For example, 100.6 adds nothing and 101.2 adds
        // 1.
        if (iValue > bonus) {
            caster.meleeDamageBonus += iValue - bonus;
            bonus = iValue;
        }
    }
}
