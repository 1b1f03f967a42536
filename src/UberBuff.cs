/// <summary>
/// Base for uber buffs: starting one calls BeginUberFx and plays the party's uber effect. Ending
/// one calls EndUberFx and stops the party effect once no other UberBuff remains.
/// BuffInvoluntaryBullet skips both steps.
/// </summary>
public abstract class UberBuff : BuffBase
{
    protected override void OnInitialize()
    {
        if (this is BuffInvoluntaryBullet)
            return;

        BattleManager.instance.BeginUberFx();
        victimParty.uberFx.Play();
    }
    
    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (this is BuffInvoluntaryBullet)
            return;

        BattleManager.instance.EndUberFx();

        if (!this.IsExistOther<UberBuff>())
            victimParty.uberFx.Stop();
    }
}
