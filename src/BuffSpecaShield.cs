/*
 * Both hooks are empty, so adding or removing this buff changes no state here.
 */
using UnityEngine;

public class BuffSpecaShield : BuffBase {
    public BuffSpecaShield () {
    }
    
    protected override void OnInitialize () {
    }
    protected override void OnDestroy() {
    }
}
