/*
 * Taunt variant that puts the victim party's auto-attack in panic, taunts the party at itself, and
 * plays the fear effect. Every 3 seconds it moves the party by a random whole offset of -10 to 9
 * on x and z, clamped into the field, since integer Random.Range excludes its maximum.
 */
using UnityEngine;
using System;

public sealed class DebuffPanic : DebuffTaunt
{
    const int MoveRange = 10;
    const float UpdateInterval = 3;

    float nextUpdateTime;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        victimParty.autoAttack.isPanic = true;
        victimParty.BeginTaunt(victim);
        victimParty.fearFx.Play();

        // Starting at the current time makes the first move happen on the first update.
        nextUpdateTime = BattleTime.time;

        onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.autoAttack.isPanic = false;

        // fearFx is left playing while a DebuffModoribashi still uses it.
        if (!this.IsExistOther<DebuffModoribashi>())
            victimParty.fearFx.Stop();

        base.OnDestroy();
    }

    void OnUpdate()
    {
        if (BattleTime.time < nextUpdateTime)
            return;

        nextUpdateTime = BattleTime.time + UpdateInterval;

        var v = victim.position + new Vector3(UnityEngine.Random.Range(-MoveRange, MoveRange), 0, UnityEngine.Random.Range(-MoveRange, MoveRange));

        BattleManager.ClampInField(ref v);

        victimParty.MoveTo(v);
    }
}
