/// <summary>
/// Abstract taunt base that calls ExceptOther for other taunts on start and ends the party's taunt
/// when destroyed.
/// </summary>
public abstract class DebuffTaunt : DebuffBase
{
    protected override void OnInitialize()
    {
        this.ExceptOther<DebuffTaunt>();
    }

    protected override void OnDestroy()
    {
        victimParty.EndTaunt();
    }
}
