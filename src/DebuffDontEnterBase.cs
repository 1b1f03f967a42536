/// <summary>
/// Bars the victim party from entering its base, and clears the flag only when no other
/// DebuffDontEnterBase remains.
/// </summary>
public class DebuffDontEnterBase : DebuffBase
{
    protected override void OnInitialize()
    {
        victimParty.dontEnterBase = true;
    }

    protected override void OnDestroy()
    {
        if (!this.IsExistOther<DebuffDontEnterBase>())
            victimParty.dontEnterBase = false;
    }
}
