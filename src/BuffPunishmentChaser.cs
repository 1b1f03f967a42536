/// <summary>
/// 一条戻り橋: ATK +5 and SPD +2 to go after the enemy.
/// </summary>
public sealed class BuffPunishmentChaser : Buff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += 5;
        victim.status.extraSPD += 2;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= 5;
        victim.status.extraSPD -= 2;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
