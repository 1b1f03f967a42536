/// <summary>
/// サブタレイニアンサン: stupor; the victim's SPD and INT fall by amount.
/// </summary>
public sealed class DebuffStup : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraSPD -= amount;
        victim.status.extraINT -= amount;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraSPD += amount;
        victim.status.extraINT += amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
