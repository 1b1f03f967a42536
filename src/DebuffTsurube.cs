/*
 * Freeze that attaches the caster's second speca effect to the victim party, then detaches and
 * destroys it after the freeze teardown if it still exists.
 */
using UnityEngine;
using System;

public sealed class DebuffTsurube : DebuffFreeze
{
    GameObject fx;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        fx = (GameObject)UnityEngine.Object.Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        base.OnDestroy();

        if (fx)
        {
            victimParty.RemoveFx(fx);
            UnityEngine.Object.Destroy(fx);
        }
    }
}
