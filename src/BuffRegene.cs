/*
 * BuffEffect is a component base for buffs. Initialize records the caster, victim, amount and
 * expiry, then calls OnInitialize. LateUpdate runs the onUpdate handlers each frame and dismisses
 * the effect once a set duration runs out. Dismiss destroys the component, and Unity then calls
 * OnDestroy for teardown. BuffRegene adds amount to party regeneration, and BuffMinori adds a
 * fixed 35 on top.
 */
using UnityEngine;
using System;

public abstract class BuffEffect : MonoBehaviour {

    public PartyBehaviour caster {  get; private set; }
    public BattleChar casterChar { get; private set; }
    public float timeRemain { get { return Mathf.Max(0, endTime - BattleTime.time); } }

    protected BattleActor victim { get; private set; }
    protected PartyBehaviour victimParty { get; private set; }
    protected int amount { get; private set; }
    /// <summary>
    /// True unless a set duration has run out, which lets OnDestroy tell expiry apart from an early
    /// Dismiss.
    /// </summary>
    protected bool isDispeled { get { return endTime == 0 || timeRemain > 0; } }

    float endTime;
    bool disposed;

    protected event Action onUpdate;

    protected abstract void OnInitialize();
    protected abstract void OnDestroy();
    
    protected void ExceptOther<T>() where T : BuffEffect {
        foreach (var b in GetComponents<T>()) {
            if (b != this) {
                b.Dismiss();
            }
        }
    }
    /// <summary>
    /// GetComponents&lt;T&gt; also returns subclasses, so IsExistOther&lt;BuffRegene&gt; counts a
    /// BuffMinori too. This instance is excluded because it can still be attached during its own
    /// teardown.
    /// </summary>
    protected bool IsExistOther<T>() where T : BuffEffect {
        foreach (var b in GetComponents<T>()) {
            if (b != this) {
                return true;
            }
        }
        return false;
    }

    public void Initialize(PartyBehaviour caster, int amount, float duration) {
        Initialize(caster, caster.leaderChar, amount, duration);
    }
    public void Initialize(PartyBehaviour caster, BattleChar casterChar, int amount, float duration = -1f) {
        victim = GetComponent<BattleActor> ();
        victimParty = victim as PartyBehaviour;
        this.caster = caster;
        this.casterChar = casterChar;
        this.amount = amount;
        // A negative duration, including the default -1, leaves endTime at 0, meaning no expiry.
        // Duration 5 at time 10 expires at 15.
        if(duration >= 0) {
            endTime = BattleTime.time + duration;
        } else {
            endTime = 0;
        }
        OnInitialize ();
    }
    public void Dismiss() {
        // The flag stops a second call, such as OnAttack followed by OnReveal, from destroying the
        // component twice.
        if (!disposed) {
            disposed = true;
            DestroyImmediate (this);
        }
    }
    void LateUpdate() {
        if (onUpdate != null) {
            onUpdate ();
        }
        if(endTime > 0 && timeRemain <= 0) {
            Dismiss ();
        }
    }
}

public class BuffRegene : BuffBase {
    public BuffRegene () {
    }

    protected override void OnInitialize () {
        victimParty.regeneration += amount;
        victimParty.regeneFx.Play ();
    }
    protected override void OnDestroy() {
        if (!BattleManager.exists) {
            return;
        }
        victimParty.regeneration -= amount;
        if(!IsExistOther<BuffRegene>()) {
            victimParty.regeneFx.Stop();
        }
    }
}

public sealed class BuffMinori : BuffRegene {

    public BuffMinori () {
    }
    protected override void OnInitialize () {
        base.OnInitialize ();
        victimParty.regeneration += 35;
    }
    protected override void OnDestroy() {
        if (!BattleManager.exists) {
            return;
        }
        victimParty.regeneration -= 35;
        base.OnDestroy ();
    }
}
