/// <summary>
/// Debuff that lowers the victim's damage absorption by 33, adding it back on teardown while a
/// BattleManager exists.
/// </summary>
public sealed class DebuffSizuha : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.damageAbsorb -= 33;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.damageAbsorb += 33;

        base.OnDestroy();
    }
}
