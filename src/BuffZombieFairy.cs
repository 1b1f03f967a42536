/*
 * Works as a shield of four hit markers. Each Invoke sends InvokeRP through RPCMode.All, which
 * plays the depop sound and hides the next child of fx, so fx needs at least four children. The
 * fourth hit dismisses the buff, and teardown resets the caster's spell cooldown to 0.
 */
using UnityEngine;
using JALDADOR;

public partial class BuffZombieFairy : BuffBase {
    public AudioClip depopSE;

    int hitCount;
    GameObject fx;

    public BuffZombieFairy () {
    }

    public void Invoke(BattleActor attacker) {
        this.RPC(RPCMode.All, InvokeRP);
    }

    [RPC]
    void InvokeRP() {

        SoundManager.PlaySE(depopSE);

        fx.transform.GetChild(hitCount).gameObject.SetActive(false);
        hitCount++;

        if(hitCount >= 4) {
            Dismiss();
        }
    }

    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }

        if (fx) {
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }

        casterChar.speca.SetCooldownTime(0);
    }
    
}
