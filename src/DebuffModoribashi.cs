/*
 * Keeps the victim party out of its base and plays its fear effect. On the victim's controlling
 * side it marches the party to its own team's outpost chosen by amount, switches to the home base
 * when that outpost dies, and dismisses itself once the home base is dead.
 */
using UnityEngine;

public sealed class DebuffModoribashi : DebuffDontEnterBase
{
    public OutpostBehaviour target { get; private set; }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        victimParty.fearFx.Play();

        if (victim.isUnderControl)
        {
            target = BattleManager.instance.outposts[victim.teamID, amount];

            // The destination is one unit beside the outpost: +x for team 0 and -x for team 1.
            victimParty.MoveTo(target.position + (victim.teamID == 0 ? Vector3.right : Vector3.left));
            onUpdate += OnUpdate;
        }
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        // fearFx is shared with DebuffPanic, so it keeps playing while one of those remains.
        if (!this.IsExistOther<DebuffPanic>())
            victimParty.fearFx.Stop();

        if (victim.isUnderControl)
            onUpdate -= OnUpdate;

        base.OnDestroy();
    }

    void OnUpdate()
    {
        if (target.isAlive)
            return;

        if (target.partyID != OutpostBehaviour.HomebaseID)
        {
            target = BattleManager.instance.outposts[victim.teamID, OutpostBehaviour.HomebaseID];
            victimParty.MoveTo(target.position + (victim.teamID == 0 ? Vector3.right : Vector3.left));
        }
        else
            Dismiss();
    }
}
