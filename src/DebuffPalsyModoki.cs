/// <summary>
/// 天女の檄雷: a palsy-like numbness; SPD -2 and attacks come a third slower.
/// </summary>
public sealed class DebuffPalsyModoki : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= 2;
        victim.status.fireIntervalRate /= 0.75f;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += 2;
        victim.status.fireIntervalRate *= 0.75f;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
