/*
 * Debuff that lowers ATK and INT by 1 and SPD by 2, then takes 3 more ATK and INT every 3 seconds.
 * The controlling caster damages the victim team's home base by 40 plus the victim's COST when the
 * party enters its base, or when the victim is dead at teardown.
 */
using UnityEngine;

public sealed class DebuffOsekkyou : Debuff
{
    const float Interval = 3;

    float lastTime;
    int count;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK -= 1;
        victim.status.extraINT -= 1;
        victim.status.extraSPD -= 2;
        victim.NotifyStatusUpdate();

        victimParty.onEnterBase += OnEnterBase;

        lastTime = BattleTime.time;
        onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        // This restores the growing penalty as well: after 4 ticks, 1 + 12 = 13 ATK and INT come
        // back.
        victim.status.extraATK += 1 + 3 * count;
        victim.status.extraINT += 1 + 3 * count;
        victim.status.extraSPD += 2;
        victim.NotifyStatusUpdate();

        victimParty.onEnterBase -= OnEnterBase;

        if (caster.isUnderControl && victim.isDead)
            BattleManager.instance.outposts[victim.teamID, OutpostBehaviour.HomebaseID].Damage(caster, 40 + victim.status.COST, false);

        base.OnDestroy();
    }

    void OnUpdate()
    {
        if (BattleTime.time - lastTime >= Interval)
        {
            // Advancing by Interval instead of to the current time keeps ticks on a 3-second grid;
            // after a long gap, one tick lands per update until it catches up.
            lastTime += Interval;
            count++;
            victim.status.extraATK -= 3;
            victim.status.extraINT -= 3;
            victim.NotifyStatusUpdate();
        }
    }

    void OnEnterBase()
    {
        if (caster.isUnderControl)
            BattleManager.instance.outposts[victim.teamID, OutpostBehaviour.HomebaseID].Damage(caster, 40 + victim.status.COST, false);

        Dismiss();
    }
}
