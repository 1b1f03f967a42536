using UnityEngine;
using System;

public sealed class DebuffGionSama : DebuffFreeze
{
    const float AttackInterval = 1.5f;

    GameObject fx;
    float nextAttackTime;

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

        // Damages the victim for 60 at most once every 1.5 seconds.
        nextAttackTime = BattleTime.time + AttackInterval;
        victim.Damage(null, 60, false);
    }
}
