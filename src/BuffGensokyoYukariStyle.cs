using UnityEngine;
using System.Linq;

/// <summary>
/// プリンセス天狐: carried by the card's effect. Every second, enemy parties within the squared
/// range amount of the effect take 15 damage and are slowed (SPD -3) until the next second.
/// Initializing it again only restarts the beat.
/// </summary>
public sealed class BuffGensokyoYukariStyle : BuffBase
{
    const float Interval = 1.0f;

    float nextActionTime;

    protected override void OnInitialize()
    {
        nextActionTime = BattleTime.time + Interval;
        // Only the controlling side hands out the damage, so it is dealt once over the network.
        if (caster.isUnderControl)
        {
            onUpdate -= OnUpdate;
            onUpdate += OnUpdate;
        }
    }

    protected override void OnDestroy()
    {
    }

    void OnUpdate()
    {
        if (BattleTime.time < nextActionTime)
            return;

        nextActionTime = BattleTime.time + Interval;

        var center = transform.position;
        foreach (var p in BattleManager.instance.allParties.Where(o => o.teamID != caster.teamID && o.isAlive && (o.position - center).sqrMagnitude <= amount))
        {
            p.AddBuff<DebuffSPD>(caster, 3, Interval);
            p.Damage(caster, 15, false);
        }
    }
}
