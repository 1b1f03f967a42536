/// <summary>
/// Debuff that takes 4 SPD. If it ends without dispel while the victim lives, the controlling
/// caster applies a BuffTakeminakata with the same amount.
/// </summary>
public sealed class DebuffTakeminakata : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= 4;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += 4;

        base.OnDestroy();

        if (caster.isUnderControl && (!victim.isDead) && (!isDispeled))
            victim.AddBuff<BuffTakeminakata>(caster, 0, amount);
    }
}
