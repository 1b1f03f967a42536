using UnityEngine;

public partial class BuffZombieFairy {

    protected override void OnInitialize() {

        hitCount = 0;

        // One child of fx for each of the 4 hits; its sound plays as each one goes.
        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        depopSE = fx.audio.clip;
        victimParty.AddFx(fx, true);
    }
}
