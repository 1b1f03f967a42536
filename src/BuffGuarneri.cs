/// <summary>
/// UberBuff that adds 12 ATK and 2 SPD to the victim, and subtracts the same amounts in OnDestroy
/// while a BattleManager still exists.
/// </summary>
public sealed class BuffGuarneri : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 12;
        victim.status.extraSPD += 2;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= 12;
        victim.status.extraSPD -= 2;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
