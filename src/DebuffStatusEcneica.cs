/// <summary>
/// 客星の明るすぎる夜: struck by the star, the victim's ATK and INT fall by amount / 25 (175
/// gives 7).
/// </summary>
public sealed class DebuffStatusEcneica : Debuff
{
    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.status.extraATK -= amount / 25;
        victim.status.extraINT -= amount / 25;
        victim.NotifyStatusUpdate();
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        victim.status.extraATK += amount / 25;
        victim.status.extraINT += amount / 25;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
