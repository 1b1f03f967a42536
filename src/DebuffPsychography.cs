/// <summary>
/// Debuff that cuts RNG by 4 and doubles fireIntervalRate by dividing by 0.5; OnDestroy multiplies
/// by 0.5 and adds the RNG back.
/// </summary>
public sealed class DebuffPsychography : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraRNG -= 4;
        victim.status.fireIntervalRate /= 0.5f;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraRNG += 4;
        victim.status.fireIntervalRate *= 0.5f;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
