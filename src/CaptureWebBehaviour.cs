/*
 * A trap that webs parties standing inside the radius of the summoner card's area. About three
 * times a second the controlling side adds a DebuffCaptureWeb to each party inside that lacks one.
 * It also removes this summoner's web from each party outside. On death it removes every web this
 * summoner cast, then destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class CaptureWebBehaviour : TrapObjectBehaviour
{
    private const float UpdateInterval = 0.3333f;

    public AudioClip setupSE;

    private float nextUpdateTime, sqrRange;
    private PartyBehaviour[] otherParties;

    protected override void OnInitialize()
    {
        SoundManager.PlaySE(setupSE);

        nextUpdateTime = BattleTime.time;
        sqrRange = Mathf.Pow(summonerChar.speca.area.width_radius, 2.0f);

        // Only the summoner is excluded; there is no team filter, so its teammates are included.
        otherParties = BattleManager.instance.allParties
            .Except(new[] { summoner })
            .ToArray();
    }

    protected override void OnUpdate()
    {
        if (!isUnderControl) return;

        if (BattleTime.time < nextUpdateTime) return;
        nextUpdateTime += CaptureWebBehaviour.UpdateInterval;

        foreach (var o in otherParties)
        {
            var sqrdist = (o.position - transform.position).sqrMagnitude;
            if (sqrdist < sqrRange)
            {
                // Checking for an existing web prevents stacking, and a web from any caster
                // counts.
                if (!o.GetComponent<DebuffCaptureWeb>())
                    o.AddBuff<DebuffCaptureWeb>(summoner, 0, -1.0f);
            }
            else
            {
                var debuff = o.GetComponent<DebuffCaptureWeb>();
                // Only webs cast by this summoner are removed, so webs from other casters stay.
                if (debuff && debuff.caster == summoner)
                    o.DismissBuff<DebuffCaptureWeb>(debuff);
            }
        }
    }

    protected override IEnumerator DieCoroutine()
    {
        foreach (var p in otherParties)
        {
            var debuff = p.GetComponent<DebuffCaptureWeb>();
            if (debuff && debuff.caster == summoner)
                p.DismissBuff<DebuffCaptureWeb>(debuff);
        }

        yield return null;

        Destroy(gameObject);
    }
}
