/// <summary>
/// 天女の檄雷: the victim's ATK falls by amount (a negative amount raises it).
/// </summary>
public sealed class DebuffPhysicalPunishment : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK -= amount;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK += amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
