using UnityEngine;

/// <summary>
/// On top of DebuffDontMove, marks the victim as freezing and exits every exclusive child state
/// except BattleCharSiege. The flag clears only when no other DebuffFreeze remains.
/// </summary>
public abstract class DebuffFreeze : DebuffDontMove
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.isFreezing = true;

        foreach (var es in victim.GetComponentsInChildren<ExclusiveBattleCharState>())
            if (!(es is BattleCharSiege))
                es.ExitState();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (!this.IsExistOther<DebuffFreeze>())
            victim.isFreezing = false;

        base.OnDestroy();
    }
}
