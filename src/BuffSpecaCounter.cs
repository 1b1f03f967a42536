/*
 * Defines buffs that decide, through Invoke, whether a spell card from invoker triggers a counter.
 * Both variants decide by range alone: true when the invoker is strictly inside the squared radius
 * held in amount. Their teardown removes their party effect and destroys it.
 */
using UnityEngine;

public abstract class BuffSpecaCounter : BuffBase {
    protected BuffSpecaCounter() {
    }
    public abstract bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance);
}

public sealed partial class BuffSpecaCounterKeine : BuffSpecaCounter {
    
    GameObject fx;

    public BuffSpecaCounterKeine () {
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }

        if (fx) {
            
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }
    }
    public override bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance) {
        // amount 36 means closer than 6 units; at exactly 6 units the result is false.
        return sqrDistance < amount;
    }
}
public sealed partial class BuffSpecaCounterSatori : BuffSpecaCounter {
    GameObject fx;

    public BuffSpecaCounterSatori () {
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }

        if (fx) {
            
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }
    }
    public override bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance) {
        return sqrDistance < amount;
    }
}
