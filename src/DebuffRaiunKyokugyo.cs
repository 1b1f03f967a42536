using UnityEngine;

public sealed class DebuffRaiunKyokugyo : DebuffFreeze
{
    GameObject fx;

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        base.OnDestroy();

        if (fx)
        {
            victimParty.RemoveFx(fx);
            // The particles are stopped and the object itself is not destroyed.
            fx.GetComponentInChildren<ParticleSystem>().Stop();
        }
    }
}
