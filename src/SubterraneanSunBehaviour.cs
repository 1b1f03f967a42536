/*
 * A trap that, once per second on the controlling instance, damages every living enemy party
 * within range by a random 70 to 99, starting one second after it is placed. The alert particle
 * marks the area in the summoner's team colour at 40% opacity.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using JALDADOR;

public class SubterraneanSunBehaviour : TrapObjectBehaviour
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
        // Adding 1 rather than resetting from now keeps ticks on a one-second grid.
        nextUpdateTime += 1;

        var enemies = batman.AllParties(1 - summoner.teamID).
            Where(p => p.isAlive && (p.position - transform.position).sqrMagnitude < sqrRange).ToArray();
        
        foreach(var p in enemies)
        {
            p.Damage(summoner, UnityEngine.Random.Range(70, 100), false);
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
