/// <summary>
/// 吸血鬼のカリスマ: awed by the caster, the victim's ATK falls by amount.
/// </summary>
public sealed class DebuffCharisma : Debuff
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
