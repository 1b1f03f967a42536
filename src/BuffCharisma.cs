/*
 * UberBuff that adds 12 ATK and cuts fireIntervalRate to 60%, and heals attackers from the
 * victim's party after each attack while it is active.
 */
using UnityEngine;

public sealed class BuffCharisma : UberBuff
{
    void OnAttack(PartyBehaviour attacker, PartyBehaviour target, int damage, bool crit)
    {
        // The heal is a third of the damage, using integer division, with a floor of 1: 10 damage
        // heals 3, and 2 damage heals 1.
        attacker.Heal(caster, Mathf.Max(1, damage / 3), false);
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 12;
        victim.status.fireIntervalRate *= 0.6f;
        victim.NotifyStatusUpdate();

        victimParty.onAttack += OnAttack;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= 12;
        victim.status.fireIntervalRate /= 0.6f;
        victim.NotifyStatusUpdate();

        victimParty.onAttack -= OnAttack;

        base.OnDestroy();
    }
}
