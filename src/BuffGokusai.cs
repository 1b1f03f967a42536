/// <summary>
/// UberBuff that adds ATK, 25 damage absorption and 25 melee damage bonus. It also gives the victim
/// party a dash skill in Rampage mode, plus Rampage on any melee skill.
/// </summary>
public sealed class BuffGokusai : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 20;
        victim.status.damageAbsorb += 25;
        victim.NotifyStatusUpdate();

        victimParty.AddSkill<SkillDash>(1);
        victimParty.dashSkill.Rampage(true);

        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(true);

        victimParty.meleeDamageBonus += 25;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.meleeDamageBonus -= 25;

        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(false);

        // Rampage is turned off before the dash skill is removed, the reverse of the order used in
        // OnInitialize.
        victimParty.dashSkill.Rampage(false);
        victimParty.RemoveSkill<SkillDash>();

        victim.status.extraATK -= 20;
        victim.status.damageAbsorb -= 25;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
