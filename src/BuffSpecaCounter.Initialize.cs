using UnityEngine;

public sealed partial class BuffSpecaCounterKeine {

    public static BuffSpecaCounterKeine Add(BattleActor actor) {
        return actor.gameObject.AddComponent<BuffSpecaCounterKeine>();
    }
    protected override void OnInitialize() {

        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }
}
public sealed partial class BuffSpecaCounterSatori {

    public static BuffSpecaCounterSatori Add(BattleActor actor) {
        return actor.gameObject.AddComponent<BuffSpecaCounterSatori>();
    }
    protected override void OnInitialize() {

        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }
}
