/// <summary>
/// UberBuff that grants large ATK, INT, RNG and SPD bonuses, a 0.75 fire interval factor and 75
/// party siege speed. After teardown, if the caster is under control, the victim still lives and
/// the buff was not dispeled, the victim dies.
/// </summary>
public sealed class BuffDareIna : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 30;
        victim.status.extraINT += 10;
        victim.status.extraRNG += 3;
        victim.status.extraSPD += 3;
        victim.status.fireIntervalRate *= 0.75f;
        victim.NotifyStatusUpdate();

        victimParty.siegeSpeedBonus += 75;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.siegeSpeedBonus -= 75;

        victim.status.extraATK -= 30;
        victim.status.extraINT -= 10;
        victim.status.extraRNG -= 3;
        victim.status.extraSPD -= 3;
        victim.status.fireIntervalRate /= 0.75f;
        victim.NotifyStatusUpdate();

        base.OnDestroy();

        if (caster.isUnderControl && !victim.isDead && (!isDispeled))
            victim.Die(null);
    }
}
