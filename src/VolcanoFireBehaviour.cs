/*
 * A trap that, on the controlling instance, strikes one random living enemy party within range for
 * 100 to 200 damage, then waits a random whole 1 to 4 seconds before the next strike. The first
 * strike can come one second after placement.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using JALDADOR;

public class VolcanoFireBehaviour : TrapObjectBehaviour
{
    public ParticleSystem particle;
    public ParticleSystem alert;

    public float range;

    float nextUpdateTime;
    float sqrRange;
    
    protected override void OnInitialize()
    {
        var color = summoner.teamColor;
        color.a = 0.4f;
        alert.startColor = color;
        alert.startSize = range * 2f * 1.4f;

        nextUpdateTime = BattleTime.time + 1;

        sqrRange = range * range;
    }

    protected override void OnUpdate()
    {
        if(! isUnderControl) return;

        if (BattleTime.time < nextUpdateTime) return;
        // The next time counts from now, so a stalled frame does not cause catch-up strikes.
        nextUpdateTime = BattleTime.time + UnityEngine.Random.Range(1, 5);

        var enemies = batman.AllParties(1 - summoner.teamID).
            Where(p => p.isAlive && (p.position - transform.position).sqrMagnitude < sqrRange).ToArray();
        
        // With no enemy in range the tick passes without a strike.
        if(enemies.Length > 0)
        {
            enemies[UnityEngine.Random.Range(0, enemies.Length)].Damage(summoner, UnityEngine.Random.Range(100, 201), false);
        }
    }

    protected override IEnumerator DieCoroutine()
    {
        alert.Stop();
        particle.Stop();

        while (alert.IsAlive() || particle.IsAlive()) yield return null;

        UnityEngine.Object.Destroy(gameObject);
    }
}
