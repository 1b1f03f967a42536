using UnityEngine;
using System.Linq;

/// <summary>
/// 幻想風靡: carried by the card's effect. Every second, enemy parties within the squared range
/// amount of the effect take 20 damage.
/// </summary>
public sealed class BuffBoundary : BuffBase
{
    const float Interval = 1.0f;

    float nextActionTime;

    protected override void OnInitialize()
    {
        nextActionTime = BattleTime.time + Interval;
        // Only the controlling side deals the damage, so it is dealt once over the network.
        if (caster.isUnderControl)
            onUpdate += OnUpdate;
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
            p.Damage(caster, 20, false);
    }
}
