/*
 * Don't-enter-base debuff that also cuts damage absorption by 50 and attaches the caster's first
 * speca effect to the victim party, undoing both on teardown.
 */
using UnityEngine;
using System;

public sealed class DebuffYakujinSama : DebuffDontEnterBase
{
    GameObject fx;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.damageAbsorb -= 50;

        fx = (GameObject)UnityEngine.Object.Instantiate(casterChar.specaFx[0]);
        victimParty.AddFx(fx, true);
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.damageAbsorb += 50;

        base.OnDestroy();

        if (fx)
        {
            victimParty.RemoveFx(fx);
            UnityEngine.Object.Destroy(fx);
        }
    }
}
