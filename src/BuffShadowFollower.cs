/// <summary>
/// 一条戻り橋: SPD +2 and graze +20, following the enemy like a shadow.
/// </summary>
public sealed class BuffShadowFollower : Buff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD += 2;
        victim.status.extraGrazeChance += 20;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD -= 2;
        victim.status.extraGrazeChance -= 20;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
