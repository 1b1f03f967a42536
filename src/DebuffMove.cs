/// <summary>
/// Held in place by a spell card; SPD also falls by amount.
/// </summary>
public sealed class DebuffMove : DebuffDontMove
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
