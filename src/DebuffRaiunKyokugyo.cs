using UnityEngine;

public sealed class DebuffRaiunKyokugyo : DebuffFreeze
{
    GameObject fx;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        // amount is the index of the caster's character that holds the effect.
        fx = (GameObject)Object.Instantiate(caster.GetCharByIndex(amount).specaFx[1]);
        victimParty.AddFx(fx, true);
    }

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
