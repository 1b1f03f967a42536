using UnityEngine;
using System;

public sealed class DebuffTsurube : DebuffFreeze
{
    GameObject fx;

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        base.OnDestroy();

        // The effect is detached from the party before it is destroyed.
        if (fx)
        {
            victimParty.RemoveFx(fx);
            UnityEngine.Object.Destroy(fx);
        }
    }
}
