/*
 * Freeze that first calls ExceptOther for DebuffDontMove, then sends the victim party into its
 * base. When it ends, unless the game is over, the party begins leaving toward its move
 * destination or its follow target's position.
 */
using UnityEngine;

public sealed class DebuffSukima : DebuffFreeze
{
    protected override void OnInitialize()
    {
        this.ExceptOther<DebuffDontMove>();

        base.OnInitialize();

        victimParty.EnterBase();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        base.OnDestroy();

        if (!BattleManager.exists || BattleManager.instance.isGameOver)
            return;

        if (victimParty.moveState)
            victimParty.BeginExitBase(victimParty.moveState.destination);
        else if (victimParty.followState)
            victimParty.BeginExitBase(victimParty.followState.target.position);
    }
}
