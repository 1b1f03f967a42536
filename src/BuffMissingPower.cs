/*
 * Sets dontAttack, adds 18 ATK and 50 damage absorb, and, if the party has a melee skill, marks it
 * isMissingPower and starts Rampage. It also hides the party's fellows and tweens the caster
 * character to eight times its size and 4 units down over one second with bounce easing. OnDestroy
 * reverses each step, and clears the shared flags only when no other buff that also sets them
 * remains.
 */
using UnityEngine;

public sealed class BuffMissingPower : UberBuff {
    const float Size = 8f;
    GameObject[] specaFx;
    
    public BuffMissingPower () {
    }
    protected override void OnInitialize () {

        specaFx = casterChar.specaFx;

        victim.dontAttack = true;
        base.OnInitialize ();
        
        victim.status.extraATK += 18;
        victim.status.damageAbsorb += 50;
        victim.NotifyStatusUpdate ();

        if (victimParty.meleeSkill) {
            victimParty.meleeSkill.isMissingPower = true;
            victimParty.meleeSkill.Rampage(true);
        }

        victimParty.HideFellow (true);

        iTween.ScaleTo (casterChar.gameObject, iTween.Hash(
            "scale", Vector3.one * Size,
            "time", 1,
            "easetype", iTween.EaseType.easeInOutBounce));
        iTween.MoveTo (casterChar.gameObject, iTween.Hash(
            "islocal", true,
            "y", -4f,
            "time", 1,
            "easetype", iTween.EaseType.easeInOutBounce));
    }
    protected override void OnDestroy () {

        // Without a BattleManager, every reversal is skipped, including base.OnDestroy.
        if (!BattleManager.exists) {
            return;
        }

        if (!IsExistOther<BuffDontAttack>() && !IsExistOther<BuffMissingPower>() && !IsExistOther<BuffHydroCamo>()) {
            victim.dontAttack = false;
        }

        victim.status.extraATK -= 18;
        victim.status.damageAbsorb -= 50;
        victim.NotifyStatusUpdate ();

        if (victimParty.meleeSkill) {
            // isMissingPower stays set while another BuffMissingPower or a BuffSensensange is
            // present, but Rampage(false) is called regardless.
            if (!IsExistOther<BuffMissingPower>() && !IsExistOther<BuffSensensange>()) {
                victimParty.meleeSkill.isMissingPower = false;
            }
            victimParty.meleeSkill.Rampage(false);
        }

        victimParty.HideFellow (false);

        // Back to the normal size and height over one second.
        iTween.ScaleTo (casterChar.gameObject, iTween.Hash(
            "scale", Vector3.one,
            "time", 1,
            "easetype", iTween.EaseType.easeInOutBounce));
        iTween.MoveTo (casterChar.gameObject, iTween.Hash(
            "islocal", true,
            "y", 0f,
            "time", 1,
            "easetype", iTween.EaseType.easeInOutBounce));

        base.OnDestroy ();
    }
}
