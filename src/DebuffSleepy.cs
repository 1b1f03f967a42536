/// <summary>
/// 八雲紫の神隠し: drowsy; SPD -2 and attacks come a quarter slower.
/// </summary>
public sealed class DebuffSleepy : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= 2;
        victim.status.fireIntervalRate /= 0.8f;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += 2;
        victim.status.fireIntervalRate *= 0.8f;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
