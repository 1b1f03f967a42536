/*
 * Runs one shot of a party's attack as an exclusive state on that party. Initialize claims the
 * exclusive slot and stretches the turret's particle lifetime to cover the attack range. When the
 * shot is effective, it starts the sound timer and, for a party under control, either a buff's
 * attack coroutine or the built-in damage coroutine. Start runs a frame later, after
 * attackOverride is known. It plays the animation and particles and turns toward the target with a
 * lead on its motion until the turret's delay plus duration pass, then removes the component.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public sealed class BattleCharAttack : ExclusiveBattleCharState
{
  /// <summary>
  /// Added to the party's attack range both for the particle lifetime and for the hit check in
  /// AttackCoroutine.
  /// </summary>
  private const float ExtraRange = 6f;

  public PartyBehaviour target { get; private set; }

  private ParticleSystem turret;
  private bool isCritical;
  private float bulletSpeed;

  public void Initialize(PartyBehaviour target, ParticleSystem turret, bool isCritical, bool effective)
  {
    party.AssignExclusiveState(this);

    this.target = target;
    this.turret = turret;
    this.isCritical = isCritical;

    // Seconds per unit of distance. For example, startSpeed 20 gives 0.05, and with attack range 4
    // plus 6 the particles live 0.5 seconds, just enough to reach the far edge.
    bulletSpeed = 1f / turret.startSpeed;
    turret.startLifetime = bulletSpeed * (party.status.attackRange + ExtraRange);

    if (effective)
    {
      StartCoroutine(SECoroutine());

      if (party.isUnderControl)
      {
        // BuffElixir is checked first and returns, so it wins over BuffAttackAll, and with neither
        // the built-in coroutine runs. A party not under control gets no damage coroutine from
        // here.
        attackOverride = party.GetComponent<BuffElixir>();
        if (attackOverride)
        {
          StartCoroutine(attackOverride.AttackCoroutine(isCritical));
          return;
        }

        attackOverride = party.GetComponent<BuffAttackAll>();
        if (attackOverride)
        {
          StartCoroutine(attackOverride.AttackCoroutine(isCritical));
        }
        else
        {
          StartCoroutine(AttackCoroutine());
        }
      }
    }
  }

  BuffAttackAll attackOverride;

  public override void ExitState()
  {
    // Leaves the animator alone while the party is frozen, then stops the turret and removes the
    // component at once.
    if (!party.isFreezing && currentChar)
      currentChar.mainAnimator.Play("wait");

    turret.Stop();

    DestroyImmediate(this);
  }

  private IEnumerator Start()
  {
    if (currentChar)
      currentChar.mainAnimator.SetTrigger("attack");

    // The turret is not played when a buff coroutine has taken over the attack.
    if (attackOverride == null)
      turret.Play(isCritical);

    var lastTargetPos = target.position;

    var endTime = BattleTime.time + turret.startDelay + turret.duration;
    do
    {
      yield return null;

      party.Reveal();

      // While disabled the loop keeps waiting without aiming, and the end time still runs out.
      if (!enabled)
        continue;

      if (target.IsSelectable(party.teamID))
      {
        var dirvec = target.position - transform.position;
        var sqrDistance = dirvec.sqrMagnitude;
        if (sqrDistance > 0.01f)
        {
          // The lead grows with squared distance and is five times smaller for a critical shot. At
          // 10 units (100 squared), a normal shot leads by the target's per-second velocity times
          // 1.0 and a critical shot by 0.2.
          var predictionRate = isCritical ? (sqrDistance * 0.002f) : (sqrDistance * 0.01f);
          var prediction = (target.position - lastTargetPos) / BattleTime.deltaTime * predictionRate;
          transform.rotation = Quaternion.RotateTowards(
              transform.rotation,
              Quaternion.LookRotation(dirvec + prediction),
              BattleTime.deltaTime * TurnSpeed);
        }
        // Only refreshed while the target is selectable, so the velocity estimate spans any frames
        // in which it was not.
        lastTargetPos = target.position;
      }
    } while (BattleTime.time < endTime);

    DestroyImmediate(this);
  }

  private IEnumerator SECoroutine()
  {
    // Waits out the turret's start delay so the sound starts with the first particle. A critical
    // shot plays the clip on the turret's first child instead.
    var fireTime = BattleTime.time + turret.startDelay;
    while (BattleTime.time < fireTime)
      yield return null;

    if (isCritical)
    {
      SoundManager.PlaySE(turret.transform.GetChild(0).audio.clip);
    }
    else
    {
      SoundManager.PlaySE(turret.audio.clip);
    }
  }

  private IEnumerator AttackCoroutine()
  {
    var startDelay = turret.startDelay;

    float distance;
    if (isCritical)
    {
      // A critical shot lands a fixed 0.35 seconds after the delay and measures the distance only
      // then.
      var endTime = BattleTime.time + startDelay + 0.35f;
      while (BattleTime.time < endTime)
      {
        yield return null;
      }

      distance = (target.position - transform.position).magnitude;
    }
    else
    {
      var startTime = BattleTime.time;
      distance = (target.position - transform.position).magnitude;
      // A normal shot waits for the delay plus the travel time, re-measuring each frame, so a
      // retreating target is reached later. For example, delay 0.2, bulletSpeed 0.05 and a target
      // at 8 give 0.6 seconds.
      while ((BattleTime.time - startTime) < startDelay + (bulletSpeed * distance))
      {
        yield return null;
        distance = (target.position - transform.position).magnitude;
      }
    }

    var attackRange = party.status.attackRange + ExtraRange;
    // No damage if the target became unselectable or moved beyond range plus ExtraRange by the
    // time the shot lands.
    if (target.IsSelectable(party.teamID) && distance < attackRange)
    {
      var scatterSkillLevel = party.GetCurrentSkillLevel(SkillType.バラマキ);
      if (scatterSkillLevel > 0)
      {
        // スキル・バラマキ
        var sqrAttackRange = Mathf.Pow(attackRange, 2f);
        // Scatter targets are other parties within attack range and ahead of the shooter, where a
        // dot above 0.6 means within about 53 degrees of forward. Only enemies count unless the
        // auto attack is panicking, and the main target is never included.
        var forward = party.forward;
        var scatterTargets = from o in party.otherParties
                             where (o.party != target)
                                 && (party.autoAttack.isPanic || o.party.teamID != party.teamID)
                                 && o.party.IsSelectable(party.teamID)
                                 && o.sqrDistance <= sqrAttackRange
                                 && Vector3.Dot((o.party.position - party.position).normalized, forward) > 0.6f
                             select o.party;
        foreach (var scatterTarget in scatterTargets)
        {
          // At level 1 a moving scatter target is skipped unless its laser is charging. Higher
          // levels also hit moving targets.
          if (scatterSkillLevel == 1 && scatterTarget.isMoving && (!scatterTarget.laserSkill || !scatterTarget.laserSkill.isCharging))
            continue;

          bool crit = false;
          // Scatter damage is a third of what the main target would take, computed against the
          // main target with a separate crit flag.
          var scatterDamage = target.CalcDamage(party, ref crit) / 3;
          party.Attack(scatterTarget, scatterDamage, crit);
        }
      }

      // isCritical goes by ref, so CalcDamage can change the crit that is then shown for the main
      // hit.
      var damage = target.CalcDamage(party, ref isCritical);
      party.Attack(target, damage, isCritical);
    }
  }
}
