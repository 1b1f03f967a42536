using System.Linq;

/// <summary>
/// リトルバグストーム: every second, enemy parties within the holder's attack range are poisoned
/// by the swarm (DebuffBugStorm, regeneration -20 for 3 seconds).
/// </summary>
public sealed class BuffLittleBugStorm : Buff
{
    const float Interval = 1.0f;
    const int Poison = 20;
    const float PoisonTime = 3.0f;

    float nextActionTime;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        nextActionTime = BattleTime.time + Interval;
        // Only the controlling side hands out the poison, so it is added once over the network.
        if (caster.isUnderControl)
            onUpdate += OnUpdate;
    }

    void OnUpdate()
    {
        if (BattleTime.time < nextActionTime)
            return;

        nextActionTime = BattleTime.time + Interval;

        float sqrRange = victim.status.attackRange * victim.status.attackRange;
        foreach (var p in victim.otherParties.Where(o => o.party.teamID != victim.teamID && o.party.isAlive && o.sqrDistance <= sqrRange))
            p.party.AddBuff<DebuffBugStorm>(caster, Poison, PoisonTime);
    }
}
