/// <summary>
/// UberBuff whose bonuses scale with amount. Each point gives 6 ATK and INT and 1 RNG and SPD, and
/// fireIntervalRate is multiplied by 0.8 minus 0.1 per point.
/// </summary>
public sealed class BuffFuyajouRed : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 6 * amount;
        victim.status.extraINT += 6 * amount;
        victim.status.extraRNG += 1 * amount;
        victim.status.extraSPD += 1 * amount;
        // For amount 2 the factor is 0.6, so the interval drops to 60%; OnDestroy divides by the
        // same factor.
        victim.status.fireIntervalRate *= 0.8f - 0.1f * amount;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= 6 * amount;
        victim.status.extraINT -= 6 * amount;
        victim.status.extraRNG -= 1 * amount;
        victim.status.extraSPD -= 1 * amount;
        victim.status.fireIntervalRate /= 0.8f - 0.1f * amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
