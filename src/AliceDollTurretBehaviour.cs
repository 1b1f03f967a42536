/*
 * A stationary summoned turret that turns toward its target and fires at a fixed interval. Each
 * interval the controlling side picks the first selectable enemy party within attack range and
 * sends it through the Attack RPC, which sets the target and plays the turret particles on every
 * peer. The controlling side then waits out the bullet's flight time in AttackCoroutine before it
 * applies the hit. A static per-team count tracks live turrets: while a team is under capacity the
 * summoner's cooldown is one second, and the cooldown resets when the team's last turret dies.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UTG;

public sealed class AliceDollTurretBehaviour : CreatureBehaviour
{
    public Material[] teamMaterials;
    public int capacity;
    public float attackInterval;
    public ParticleSystem attackRangeIndicator, turret;

    /// <summary>
    /// The counts are shared by all turrets and outlive a single turret. ResetCount zeroes both
    /// entries, one per team.
    /// </summary>
    private static int[] exists = new int[BattleManager.TeamSize];
    private float nextAttackTime, sqrAttackRange, bulletSpeed;
    private BattleActor target;
    private Vector3 lastTargetPos;
    private float sqrDistance;

    public override Vector3 forward { get { return transform.forward; } }

    public static void ResetCount() { exists[0] = exists[1] = 0; }

    protected override void OnInitialize()
    {
        charRenderer.material = teamMaterials[teamID];
        deadParticlePrefab.GetComponent<ParticleRenderer>().material = teamMaterials[2 + teamID];

        nextAttackTime = BattleTime.time;

        attackRangeIndicator.startColor = teamColor;
        sqrAttackRange = Mathf.Pow(status.attackRange, 2.0f);

        // This is the inverse of the particle speed, so it holds seconds per unit and turns a
        // distance into a bullet flight time.
        bulletSpeed = 1.0f / turret.startSpeed;
        turret.startColor = this.teamColor;

        ++exists[teamID];
        // With capacity 3, the first and second turrets set a one-second cooldown, and the third
        // sets it to its own remaining lifetime.
        summonerChar.speca.SetCooldownTime(exists[teamID] < capacity ? 1.0f : timeRemain);

        onDead += (attacker) =>
        {
            --exists[teamID];
            // The count is clamped at zero so that a negative count does not carry over.
            if (exists[teamID] <= 0)
            {
                exists[teamID] = 0;
                summonerChar.speca.SetCooldownTime(0.0f);
            }
        };
    }

    protected override void OnUpdate()
    {
        if (target && target.IsSelectable(teamID))
        {
            var diff = target.position - transform.position;
            sqrDistance = diff.sqrMagnitude;
            if (sqrDistance > 0.01f)
            {
                // The lead grows with squared distance. The position difference over deltaTime is
                // the target's velocity. At 10 units the rate is 1, so the aim leads by one second
                // of movement; at 5 units it leads by a quarter second.
                var rate = sqrDistance * 0.01f;
                Vector3 prediction = (target.position - lastTargetPos) / BattleTime.deltaTime * rate;
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                                                              Quaternion.LookRotation(diff + prediction),
                                                              BattleTime.deltaTime * TurnSpeed);
            }
            // The position is stored every frame so that the next frame's difference gives the
            // velocity.
            lastTargetPos = target.position;
        }

        if (BattleTime.time < nextAttackTime) return;
        nextAttackTime = BattleTime.time + attackInterval;

        // The target is cleared each interval. Peers that are not in control get a target only
        // through the Attack RPC.
        target = null;
        if (isUnderControl)
        {
            var candidates = otherParties
                             .Where(o => o.party.teamID != teamID && o.party.IsSelectable(teamID) && o.sqrDistance <= this.sqrAttackRange)
                             .Select(o => o.party);
            BattleActor attack = candidates.FirstOrDefault();
            if (attack)
            {
                this.RPC(RPCMode.All, Attack, attack.actorID);
                StartCoroutine(AttackCoroutine());
            }
        }
    }

    [RPC]
    private void Attack(int actorID)
    {
        target = batman.GetBattleActorByID(actorID);
        lastTargetPos = target.position;
        turret.Play();
    }

    private IEnumerator AttackCoroutine()
    {
        var startDelay = turret.startDelay;
        var startTime = BattleTime.time;
        // The wait covers the particle start delay plus distance times seconds per unit, and it is
        // re-checked each frame as the target moves.
        while (BattleTime.time - startTime < startDelay + bulletSpeed * (target.position - transform.position).magnitude)
        {
            yield return null;
        }

        // The hit lands only if the target is still selectable and within attack range plus three
        // units. sqrDistance comes from OnUpdate, which refreshes it only while the target is
        // selectable.
        if (target.IsSelectable(teamID) && sqrDistance < Mathf.Pow(status.attackRange + 3.0f, 2.0f))
        {
            // A target carrying BuffZombieFairy has that buff invoked instead of taking damage.
            var zombie = target.GetComponent<BuffZombieFairy>();
            if (zombie) zombie.Invoke(this);
            else target.Damage(this, status.ATK, false);
        }
    }
}
