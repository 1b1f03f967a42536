/// <summary>
/// スピアザグングニル: the spear in hand; ATK +15 and critical chance +30.
/// </summary>
public sealed class BuffGungnir : Buff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 15;
        victim.status.extraCriticalChance += 30;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= 15;
        victim.status.extraCriticalChance -= 30;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
