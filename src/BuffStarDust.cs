/*
 * UberBuff that adds 4 SPD and puts any dash skill of the victim party into Rampage mode. The
 * public StartFx and StopFx attach and detach the second speca effect. OnDestroy reverses the
 * stats and Rampage, then detaches any remaining effect, adding AutoDestroyParticle if the victim
 * lives and destroying it at once otherwise.
 */
using UnityEngine;

public sealed class BuffStarDust : UberBuff
{
    GameObject[] specaFx;
    GameObject fx;

    public void StartFx()
    {
        fx = (GameObject)Instantiate(specaFx[1]);
        victimParty.AddFx(fx, false);
    }

    public void StopFx()
    {
        // A dash that began before the buff came has no effect to stop.
        if (!fx)
            return;

        victimParty.RemoveFx(fx);
        fx.AddComponent<AutoDestroyParticle>();
        // Clearing fx makes a later StopFx return early and lets OnDestroy skip the effect.
        fx = null;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        specaFx = casterChar.specaFx;

        victim.status.extraSPD += 4;
        victim.NotifyStatusUpdate();

        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(true);
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(false);

        victim.status.extraSPD -= 4;
        victim.NotifyStatusUpdate();

        base.OnDestroy();

        if (fx)
        {
            victimParty.RemoveFx(fx);
            
            if (victim.isAlive)
                fx.AddComponent<AutoDestroyParticle>();
            else
                Destroy(fx);
        }
    }
}
