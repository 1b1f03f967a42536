/*
 * Freeze that spawns the caster's first speca effect at the victim's position, deals 60 damage
 * with no attacker every 1.5 seconds, and destroys the effect on teardown.
 */
using UnityEngine;
using System;

public sealed class DebuffGionSama : DebuffFreeze
{
    const float AttackInterval = 1.5f;

    GameObject fx;
    float nextAttackTime;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        fx = (GameObject)UnityEngine.Object.Instantiate(casterChar.specaFx[0], victim.position, Quaternion.identity);

        // Only the controlling side deals the damage.
        nextAttackTime = BattleTime.time + AttackInterval;
        if (caster.isUnderControl)
            onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        base.OnDestroy();

        if (fx)
            UnityEngine.Object.Destroy(fx);
    }
    
    void OnUpdate()
    {
        if (BattleTime.time < nextAttackTime)
            return;

        // Each deadline is counted from the current time, so a late update pushes later hits back
        // instead of firing extra ones.
        nextAttackTime = BattleTime.time + AttackInterval;
        victim.Damage(null, 60, false);
    }
}
