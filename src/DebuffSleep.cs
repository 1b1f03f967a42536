/// <summary>
/// Asleep: frozen until the time is up or the victim is hit.
/// </summary>
public sealed class DebuffSleep : DebuffFreeze
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.onDamage += OnDamage;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.onDamage -= OnDamage;

        base.OnDestroy();
    }

    void OnDamage(BattleActor attacker, int damage, int actualDamage, bool isCritical)
    {
        if (actualDamage > 0)
            Dismiss();
    }
}
