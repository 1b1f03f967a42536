/*
 * Both counter buffs, on initialization, clone the caster's second speca effect prefab and attach
 * the clone to the victim party.
 */
using UnityEngine;

public sealed partial class BuffSpecaCounterKeine {

    protected override void OnInitialize() {

        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }
}
public sealed partial class BuffSpecaCounterSatori {

    protected override void OnInitialize() {

        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }
}
