/// <summary>
/// Debuff that takes 3 SPD and multiplies fireIntervalRate by 1.5; OnDestroy adds the SPD back and
/// divides by 1.5.
/// </summary>
public sealed class DebuffCaptureWeb : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= 3;
        victim.status.fireIntervalRate *= 1.5f;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += 3;
        victim.status.fireIntervalRate /= 1.5f;

        base.OnDestroy();
    }
}
