/*
 * DebuffDontMove sets the victim's dontMove flag and clears it only when no other DebuffDontMove
 * remains. DebuffBind also stops the moving animation on every child BattleChar and plays the
 * party's bind effect, which it stops only when no other DebuffBind remains.
 */
using UnityEngine;

public abstract class DebuffDontMove : DebuffBase
{
    protected override void OnInitialize()
    {
        victim.dontMove = true;
    }

    protected override void OnDestroy()
    {
        if (!this.IsExistOther<DebuffDontMove>())
            victim.dontMove = false;
    }
}

public sealed class DebuffBind : DebuffDontMove
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        foreach (var bc in victim.GetComponentsInChildren<BattleChar>())
            bc.mainAnimator.SetBool("moving", false);

        victimParty.bindFx.Play();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (!this.IsExistOther<DebuffBind>())
            victimParty.bindFx.Stop();

        base.OnDestroy();
    }
}
