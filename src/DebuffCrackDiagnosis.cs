/// <summary>
/// 一条戻り橋: the victim's guard is cracked; its damage absorb falls by amount.
/// </summary>
public sealed class DebuffCrackDiagnosis : Debuff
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
