using UnityEngine;

public abstract partial class BuffRitualBoundary {

    protected override void OnInitialize() {

        batman = BattleManager.instance;

        fx = (GameObject)Instantiate(casterChar.specaFx[0]);
        victimParty.AddFx(fx, true);

        // Only the controlling side hands out the area buffs and debuffs.
        if (caster.isUnderControl) {
            onUpdate += OnUpdate;
        }
    }
}
