/// <summary>
/// Caught in water: the victim's SPD falls by amount.
/// </summary>
public sealed class DebuffDrown : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= amount;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += amount;

        base.OnDestroy();
    }
}
