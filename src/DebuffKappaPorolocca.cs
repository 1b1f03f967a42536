/// <summary>
/// 河童のポロロッカ: held by the bore; damage absorb also falls by amount.
/// </summary>
public sealed class DebuffKappaPorolocca : DebuffDontMove
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.damageAbsorb -= amount;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.damageAbsorb += amount;

        base.OnDestroy();
    }
}
