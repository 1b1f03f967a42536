/// <summary>
/// 夜霧の幻影殺人鬼: the victim's ready spell cards are put on cooldown for the debuff's time.
/// </summary>
public sealed class DebuffSilence : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        if (victimParty)
        {
            Silence(victimParty.leaderChar.speca);
            Silence(victimParty.fellowChar.speca);
        }
    }

    void Silence(SpecaBehaviour speca)
    {
        if (speca && speca.isReady)
            speca.SetCooldownTime(timeRemain);
    }
}
