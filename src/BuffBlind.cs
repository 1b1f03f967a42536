/// <summary>
/// 浄玻璃の鏡: blinds the holder, who sees 3 less far.
/// </summary>
public sealed class BuffBlind : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraRNG -= 3;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraRNG += 3;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
