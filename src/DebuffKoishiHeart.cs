/// <summary>
/// Debuff that lowers the victim's ATK and INT by 5 and RNG and SPD by 1. OnDestroy adds the same
/// amounts back and notifies the status change.
/// </summary>
public sealed class DebuffKoishiHeart : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK -= 5;
        victim.status.extraINT -= 5;
        victim.status.extraRNG -= 1;
        victim.status.extraSPD -= 1;
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK += 5;
        victim.status.extraINT += 5;
        victim.status.extraRNG += 1;
        victim.status.extraSPD += 1;
        victim.NotifyStatusUpdate();
        
        base.OnDestroy();
    }
}
