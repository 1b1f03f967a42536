/*
 * Raises the victim's ATK, INT, SPD and graze chance for as long as the UberBuff lasts, and
 * subscribes to the victim's damage event so that each grazed hit stacks extra ATK and SPD.
 * OnDestroy unsubscribes, then subtracts the fixed bonus plus every stacked increment.
 */
using UnityEngine;

public sealed class BuffBishamonten : UberBuff
{
    const int exATK = 2;
    const int exSPD = 1;

    GameObject[] specaFx;
    /// <summary>
    /// Counts grazes since OnInitialize, so OnDestroy can undo every stack. For example, 3 grazes
    /// means 10+6 ATK and 3+3 SPD are removed.
    /// </summary>
    int numGrazed;

    void OnDamage(BattleActor attacker, int damage, int actualDamage, bool isCritical)
    {
        // A grazed hit (damage 0) stacks 2 ATK and 1 SPD until the buff ends.
        if (damage == 0)
        {
            numGrazed++;
            victim.status.extraATK += exATK;
            victim.status.extraSPD += exSPD;
            victim.NotifyStatusUpdate();
        }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        specaFx = casterChar.specaFx;

        victim.status.extraATK += 10;
        victim.status.extraINT += 10;
        victim.status.extraSPD += 3;
        victim.status.extraGrazeChance += 33;
        victim.NotifyStatusUpdate();

        victim.onDamage += OnDamage;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.onDamage -= OnDamage;

        victim.status.extraATK -= 10 + exATK * numGrazed;
        victim.status.extraINT -= 10;
        victim.status.extraSPD -= 3 + exSPD * numGrazed;
        victim.status.extraGrazeChance -= 33;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
