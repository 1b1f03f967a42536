/// <summary>
/// 恐怖催眠術: the mind-washed victim attacks whoever is nearest, its own side too. It wakes up
/// when the hypnotist dies. amount is the hypnotist's team.
/// </summary>
public sealed class BuffMindWash : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victimParty.autoAttack.isPanic = true;
        victimParty.fearFx.Play();

        onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        // The same flag and effect are shared with DebuffPanic.
        if (!IsExistOther<BuffMindWash>() && !IsExistOther<DebuffPanic>())
        {
            victimParty.autoAttack.isPanic = false;
            if (!IsExistOther<DebuffModoribashi>())
                victimParty.fearFx.Stop();
        }

        base.OnDestroy();
    }

    void OnUpdate()
    {
        if (!caster.isAlive)
            Dismiss();
    }
}
