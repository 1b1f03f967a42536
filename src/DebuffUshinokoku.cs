/*
 * Takes 3 SPD and shows a countdown in the party HP display. It dismisses itself if caster or
 * victim dies; otherwise, at its end without dispel, the controlling caster kills the living
 * victim.
 */
using UnityEngine;

public sealed class DebuffUshinokoku : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= 3;

        // The count is the remaining time in 3-second steps, rounded up: 7.5 seconds shows 3.
        victimParty.partyHP.parseeCount.text = Mathf.CeilToInt(timeRemain / 3).ToString();

        onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += 3;

        victimParty.partyHP.parseeCount.text = string.Empty;

        base.OnDestroy();

        if (caster.isUnderControl && (!victim.isDead) && (!isDispeled))
            victim.Die(null);
    }

    void OnUpdate()
    {
        if (!(caster.isAlive && victim.isAlive))
            Dismiss();
        else 
            victimParty.partyHP.parseeCount.text = Mathf.CeilToInt(timeRemain / 3).ToString();
    }
}
