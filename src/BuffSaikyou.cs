using UnityEngine;

/// <summary>
/// UberBuff that adds amount to ATK and 50 damage absorption. After teardown, if the caster is
/// under control and the buff was not dispeled, a still-living victim dies.
/// </summary>
public sealed class BuffSaikyou : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += amount;
        victim.status.damageAbsorb += 50;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= amount;
        victim.status.damageAbsorb -= 50;
        victim.NotifyStatusUpdate();

        base.OnDestroy();

        if (caster.isUnderControl && !victim.isDead && (!isDispeled))
            victim.Die(null);
    }
}
