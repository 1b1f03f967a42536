/// <summary>
/// 式走る: burns the victim for 25 every second.
/// </summary>
public sealed class DebuffLethalBurns : Debuff
{
    const float DamageInterval = 1.0f;

    float nextDamageTime;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        nextDamageTime = BattleTime.time + DamageInterval;
        // Only the controlling side deals the damage, so it is dealt once over the network.
        if (caster.isUnderControl)
            onUpdate += OnUpdate;
    }

    void OnUpdate()
    {
        if (BattleTime.time < nextDamageTime)
            return;

        nextDamageTime += DamageInterval;
        victim.Damage(caster, 25, false);
    }
}
