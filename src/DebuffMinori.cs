/// <summary>
/// Debuff that lowers the victim's graze chance by 33 until it is destroyed, when the 33 is added
/// back.
/// </summary>
public sealed class DebuffMinori : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraGrazeChance -= 33;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraGrazeChance += 33;

        base.OnDestroy();
    }
}
