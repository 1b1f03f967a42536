/// <summary>
/// Abstract poison that lowers the victim party's regeneration by amount, plays the poison effect,
/// and dismisses itself when the party enters its base. The two sealed subclasses add nothing but
/// their type.
/// </summary>
public abstract class DebuffPoison : DebuffBase
{
    protected override void OnInitialize()
    {
        victimParty.onEnterBase += OnEnterBase;

        victimParty.regeneration -= amount;

        victimParty.poisonFx.Play();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victimParty.onEnterBase -= OnEnterBase;

        victimParty.regeneration += amount;

        // The effect stops only once no other DebuffPoison remains on the victim.
        if (!this.IsExistOther<DebuffPoison>())
            victimParty.poisonFx.Stop();
    }

    void OnEnterBase()
    {
        Dismiss();
    }
}

public sealed class DebuffMediPoison : DebuffPoison
{
}

public sealed class DebuffBugStorm : DebuffPoison
{
}
