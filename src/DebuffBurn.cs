using System.Linq;

/// <summary>
/// フジヤマヴォルケイノ: burns the victim for 10 every half second. A new burn takes the place of
/// the old one and keeps its beat, so re-adding it does not speed up the damage.
/// </summary>
public sealed class DebuffBurn : Debuff
{
    const float DamageInterval = 0.5f;

    float nextDamageTime;

    protected override void OnInitialize()
    {
        var old = GetComponents<DebuffBurn>().FirstOrDefault(b => b != this);
        nextDamageTime = old ? old.nextDamageTime : BattleTime.time + DamageInterval;
        ExceptOther<DebuffBurn>();

        base.OnInitialize();

        // Only the controlling side deals the damage, so it is dealt once over the network.
        if (caster.isUnderControl)
            onUpdate += OnUpdate;
    }

    void OnUpdate()
    {
        if (BattleTime.time < nextDamageTime)
            return;

        nextDamageTime += DamageInterval;
        victim.Damage(caster, 10, false);
    }
}
