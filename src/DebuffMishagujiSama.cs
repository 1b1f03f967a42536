/*
 * Don't-enter-base debuff that attaches the caster's first speca effect to the victim party and
 * dismisses itself when the party enters its base. Teardown unsubscribes, lifts the restriction,
 * and removes and destroys the effect.
 */
using UnityEngine;

public sealed class DebuffMishagujiSama : DebuffDontEnterBase
{
    GameObject fx;
    GameObject fxPrefab;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        fxPrefab = casterChar.specaFx[0];
        fx = (GameObject)Object.Instantiate(fxPrefab);
        victimParty.AddFx(fx, true);

        victimParty.onEnterBase += OnEnterBase;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.onEnterBase -= OnEnterBase;

        base.OnDestroy();

        if (fx)
        {
            victimParty.RemoveFx(fx);
            Object.Destroy(fx);
        }
    }

    void OnEnterBase()
    {
        Dismiss();
    }
}
