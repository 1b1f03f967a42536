/*
 * A summoned doll that chases one enemy and blows up when it reaches it. Every two seconds the
 * controlling side picks the first selectable enemy party from otherParties, or the enemy homebase
 * outpost if there is none. It sends that choice through the SetTarget RPC, so every peer steers
 * toward the same actor. Within one unit of the target the controlling side kills the doll, and
 * the onDead handler set in OnInitialize then deals the blast and resets the summoner's card
 * cooldown.
 */
using UnityEngine;
using System.Linq;
using UTG;

public sealed class AliceDollBombBehaviour : CreatureBehaviour
{
    private const float SearchInterval = 2.0f;

    public Material[] teamMaterials;
    public GameObject countDownPrefab;

    private float nextSearchTime;
    private BattleActor target;

    public override Vector3 forward { get { return transform.forward; } }

    protected override void OnInitialize()
    {
        // teamMaterials holds the two team body materials at indices 0 and 1 and the two death
        // particle materials at 2 and 3, so teamID must be 0 or 1.
        charRenderer.material = teamMaterials[teamID];
        deadParticlePrefab.GetComponent<ParticleRenderer>().material = teamMaterials[2 + teamID];

        nextSearchTime = BattleTime.time;

        NGUITools.AddChild(batman.hud.gameObject, countDownPrefab).GetComponent<CreatureCountDown>().Initialize(this);

        // This is integer math. With INT 30, 30 * 5 / 3 = 50 gives 600 damage, and outpostDamage
        // is 50 + 15 = 65.
        var damage = Mathf.FloorToInt(550 + summoner.status.INT * 5 / 3);
        var outpostDamage = Mathf.FloorToInt(50 + summoner.status.INT / 2);
        // The range is squared so it can be compared with sqrMagnitude without a square root per
        // actor.
        var range = Mathf.Pow(status.RNG, 2);
        onDead += (attacker) =>
        {
            if (!batman.isGameOver)
            {
                if (isUnderControl)
                {
                    // Only the controlling side applies the blast, so each hit lands once. Parties
                    // and outposts take damage, and any other live enemy in range dies outright.
                    var targets = batman.allActors.Where(a => a.isAlive && a.teamID != teamID && (a.position - this.position).sqrMagnitude <= range);
                    foreach (var t in targets)
                    {
                        if (t is PartyBehaviour) t.Damage(this, damage, false);
                        else if (t is OutpostBehaviour) t.Damage(this, outpostDamage, false);
                        else t.Die(this);
                    }
                }
            }
            // The cooldown reset runs on every peer, even after game over.
            summonerChar.speca.SetCooldownTime(0.0f);
        };
    }

    protected override void OnUpdate()
    {
        if (target)
        {
            var track = target.position;
            var current = transform.position;
            var diff = track - current;
            var sqrdist = diff.sqrMagnitude;
            // A squared distance below 1 means the doll is within one unit of the target.
            if (sqrdist < 1.0f)
            {
                if (isUnderControl && !BattleTime.isPaused) Die();
                return;
            }

            if (!dontMove)
            {
                var dist = Mathf.Sqrt(sqrdist);
                // The first term stops the doll half a unit short of the target. For example, with
                // dist 4, speed 8 and deltaTime 0.1, t = min(0.875, 0.2) = 0.2, so it moves 0.8
                // units.
                var t = Mathf.Min(1.0f - 0.5f / dist,
                                  (status.moveSpeed / dist) * BattleTime.deltaTime);
                transform.position = Vector3.Lerp(current, track, t);
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                                                              Quaternion.LookRotation(diff),
                                                              BattleTime.deltaTime * TurnSpeed);
            }
        }

        if (isUnderControl)
        {
            if (BattleTime.time < nextSearchTime) return;
            // Adding the interval, rather than restarting from now, keeps searches on a fixed
            // two-second grid.
            nextSearchTime += SearchInterval;

            var candidates = otherParties
                             .Where(o => o.party.teamID != teamID && o.party.IsSelectable(teamID))
                             .Select(o => o.party);
            BattleActor next = candidates.FirstOrDefault();
            // 1 - teamID indexes the opposing team's homebase.
            if (next == null) next = batman.outposts[1 - teamID, OutpostBehaviour.HomebaseID];

            if (next != target)
            {
                // The RPC is sent only when the target changes, not on every search.
                this.RPC(RPCMode.All, SetTarget, next.actorID);
            }
        }
    }

    [RPC]
    private void SetTarget(int actorID)
    {
        target = batman.GetBattleActorByID(actorID);
    }
}
