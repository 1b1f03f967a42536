/*
 * Blocks the victim's attacks while it lasts, and on removal clears the block only if no other
 * attack-blocking buff remains.
 */
using UnityEngine;

public abstract class BuffDontAttack : BuffBase {
    protected BuffDontAttack() {
    }
    protected override void OnInitialize() {
        victim.dontAttack = true;
    }
    protected override void OnDestroy() {
        if (!IsExistOther<BuffDontAttack>() &&
            !IsExistOther<BuffMissingPower>() &&
            !IsExistOther<BuffHydroCamo>()) {
            victim.dontAttack = false;
        }
    }
}
