/*
 * Gives the caster's character a copy of an opposing party leader's speca, together with that
 * leader's effects. On the controlling side it polls each update and dismisses itself once the
 * duration has passed and the copy's cooldown is full. OnDestroy resets and restores the saved
 * speca and effects, destroys the copy, and dismisses any DebuffSpecaReplace on the target party.
 */
using UnityEngine;

public class BuffSpecaReplace : BuffEffect
{
    const float Duration = 15;
    
    PartyBehaviour target;
    GameObject[] defaultFxList;
    SpecaBehaviour defaultSpeca;
    SpecaBehaviour replacedSpeca;
    float endTime;

    protected override void OnInitialize()
    {
        // amount picks the party index on the other team, since 1 - teamID maps team 0 to 1 and
        // team 1 to 0.
        target = BattleManager.instance.parties[1 - caster.teamID, amount];

        var leader = target.leaderChar;

        defaultFxList = casterChar.specaFx;
        defaultSpeca = casterChar.speca;

        if (leader.speca)
        {
            // Working on an instantiated copy means resetting its cooldown and reshaping its area
            // leaves the leader's speca unchanged.
            replacedSpeca = JALDADOR.Utils.Instantiate(leader.speca);
            replacedSpeca.enabled = true;
            replacedSpeca.SetCooldownTime(0);

            switch (replacedSpeca.specaEffect)
            {
                case "客星の明るすぎる夜":
                    replacedSpeca.area.width_radius = 1;
                    replacedSpeca.area.offset = 3;
                    break;
                case "三歩必殺":
                    replacedSpeca.area.height_angle = 360;
                    break;
            }
        }
        else
        {
            // Without a leader speca, an empty placeholder with a default area and no name or
            // description is swapped in, so OnDestroy still has a GameObject to destroy.
            replacedSpeca = new GameObject("Dummy Spell Card").AddComponent<SpecaBehaviour>();
            replacedSpeca.area = new SpecaBehaviour.SpecaArea();

            replacedSpeca.specaName = string.Empty;
            replacedSpeca.specaDesc = string.Empty;
        }

        casterChar.ReplaceSpeca(replacedSpeca);
        casterChar.specaFx = leader.specaFx;

        if (caster.isUnderControl)
        {
            endTime = BattleTime.time + Duration;
            onUpdate += OnUpdate;
        }
    }

    void OnUpdate()
    {
        // Both conditions must hold: 15 seconds have passed and the cooldown ratio has reached 1.
        if (BattleTime.time >= endTime)
            if (replacedSpeca.cooldownRatio >= 1)
            {
                onUpdate -= OnUpdate;
                caster.DismissBuff<BuffSpecaReplace>(this);
            }
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        defaultSpeca.SetCooldownTime(0);
        casterChar.ReplaceSpeca(defaultSpeca);
        casterChar.specaFx = defaultFxList;
        Destroy(replacedSpeca.gameObject);

        var buff = target.GetComponent<DebuffSpecaReplace>();
        if (buff)
            buff.Dismiss();
    }
}
