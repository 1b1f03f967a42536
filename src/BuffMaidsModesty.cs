/// <summary>
/// UberBuff that adds 12 ATK and 20 damage absorption to the victim and 25 regeneration to its
/// party. OnDestroy removes the regeneration first, then the stat bonuses.
/// </summary>
public sealed class BuffMaidsModesty : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 12;
        victim.status.damageAbsorb += 20;
        victim.NotifyStatusUpdate();

        victimParty.regeneration += 25;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.regeneration -= 25;

        victim.status.extraATK -= 12;
        victim.status.damageAbsorb -= 20;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
