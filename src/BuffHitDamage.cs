/// <summary>
/// Adds amount to the damage of the holder's melee hits. Value2 is a second number a card keeps
/// on the buff (コーラスマスター keeps the music time in it).
/// </summary>
public sealed class BuffHitDamage : BuffBase
{
    int value2;

    public int GetValue2()
    {
        return value2;
    }

    public void SetValue2(int value)
    {
        value2 = value;
    }

    protected override void OnInitialize()
    {
        if (victimParty)
            victimParty.meleeDamageBonus += amount;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (victimParty)
            victimParty.meleeDamageBonus -= amount;
    }
}
