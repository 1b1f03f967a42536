/// <summary>
/// 一条戻り橋: SPD +4 to run the enemy down.
/// </summary>
public sealed class BuffPersuer : Buff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD += 4;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD -= 4;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
