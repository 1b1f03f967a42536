/// <summary>
/// UberBuff whose bonuses come from amount through integer division, reversed in OnDestroy with the
/// same expressions.
/// </summary>
public sealed class BuffMusouFuuin : UberBuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK += amount / 10;
        victim.status.extraINT += amount / 10;
        // With amount 200: ATK and INT gain 20, absorption gains 60, and the interval factor is 1
        // - (62-20)*0.01 = 0.58. A larger amount gives a factor closer to 1.
        victim.status.fireIntervalRate *= 1 - (62 - amount / 10) * 0.01f;
        victim.status.damageAbsorb += amount * 3 / 10;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {

        if (!BattleManager.exists)
            return;

        victim.status.extraATK -= amount / 10;
        victim.status.extraINT -= amount / 10;
        victim.status.fireIntervalRate /= 1 - (62 - amount / 10) * 0.01f;
        victim.status.damageAbsorb -= amount * 3 / 10;
        victim.NotifyStatusUpdate();
        
        base.OnDestroy();
    }
}
