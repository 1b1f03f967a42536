/// <summary>
/// Taunt that aims the victim party's auto-attack and taunt at the caster, and restores the saved
/// auto-attack target when destroyed. It dismisses itself on any update where the caster is no
/// longer selectable by the victim's team.
/// </summary>
public sealed class DebuffAsondeTaunt : DebuffTaunt
{
    PartyBehaviour lastAutoAttackTarget;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        lastAutoAttackTarget = victimParty.autoAttack.target;

        victimParty.autoAttack.target = caster;
        victimParty.BeginTaunt(caster);

        onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.autoAttack.target = lastAutoAttackTarget;

        base.OnDestroy();
    }

    void OnUpdate()
    {
        if (!caster.IsSelectable(victim.teamID))
            Dismiss();
    }
}
