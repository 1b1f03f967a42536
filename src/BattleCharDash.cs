/*
 * Moves a party to a destination at a fixed speed as an exclusive state, with a trail effect
 * parented to the party. When effective, it reveals the party and starts the BuffStarDust and
 * BuffGensouFuubi effects. For a party under control, it strikes each nearby enemy at most once
 * per dash: normal damage with BuffStarDust, and knockback plus fixed damage with BuffGensouFuubi.
 * The loop ends on arrival or when the party has neither a move nor a follow state. ExitState then
 * stops the buff effects, detaches the trail and removes the component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class BattleCharDash : ExclusiveBattleCharState
{
  private Vector3 destination;
  private float speed;
  private bool effective;

  private GameObject fx;

  public void Initialize(Vector3 destination, float speed, bool effective)
  {
    party.AssignExclusiveState(this);

    this.destination = destination;
    this.speed = speed;
    this.effective = effective;

    // The trail rides on this character root until ExitState lets it go.
    fx = (GameObject)Instantiate(party.dashPrefab);
    fx.transform.SetParent(transform, false);
  }

  public override void ExitState()
  {
    if (effective)
    {
      var stardust = party.GetComponent<BuffStarDust>();
      if (stardust)
        stardust.StopFx();

      var gensoufuubi = party.GetComponent<BuffGensouFuubi>();
      if (gensoufuubi)
        gensoufuubi.StopFx();
    }
    
    if (fx)
    {
      // Detached before stopping, so the particles already emitted stay where they are instead of
      // travelling with the party.
      fx.transform.SetParent(null);
      fx.GetComponentInChildren<ParticleSystem>().Stop();
    }

    // The moving flag is cleared only if no other state keeps the party moving.
    if (!party.isMoving && currentChar)
      currentChar.mainAnimator.SetBool("moving", false);

    DestroyImmediate(this);
  }

  private IEnumerator Start()
  {
    if (currentChar)
      currentChar.mainAnimator.SetBool("moving", true);

    BuffStarDust stardust = null;
    BuffGensouFuubi gensoufuubi = null;
    List<PartyBehaviour> hitted = null;
    if (effective)
    {
      party.Reveal();

      stardust = party.GetComponent<BuffStarDust>();
      if (stardust)
        stardust.StartFx();

      gensoufuubi = party.GetComponent<BuffGensouFuubi>();
      if (gensoufuubi)
        gensoufuubi.StartFx();

      // Hit tracking exists only for a party under control, the only case that deals dash damage.
      if (party.isUnderControl)
        hitted = new List<PartyBehaviour>(3);
    }

    for (; ; )
    {
      // The dash ends as soon as the party has neither a move state nor a follow state.
      if (!party.moveState && !party.followState)
        break;

      if (!enabled)
      {
        yield return null;
        continue;
      }

      if (effective)
      {
        if (party.isUnderControl)
        {
          var nearEnemies = from o in party.otherParties
                            where o.party.isAlive
                                && o.party.teamID != party.teamID
                                && o.sqrDistance <= 9f // 3f
                                && !hitted.Contains(o.party)
                            select o.party;
          foreach (var e in nearEnemies)
          {
            hitted.Add(e);
            if (stardust)
            {
              bool isCritical = false;
              var damage = e.CalcDamage(party, ref isCritical);
              party.Attack(e, damage, isCritical);
            }
            if (gensoufuubi)
            {
              e.KnockBack((e.position - party.position).normalized * 7f);
              // Range with int arguments excludes its maximum, so this deals 25 to 30.
              e.Damage(party, 20 + UnityEngine.Random.Range(5, 11), false);
            }
          }
        }
      }

      var p = transform.position;
      var d = destination - p;
      var l = d.magnitude;
      if (l == 0f)
        break;

      // Fraction of the remaining distance covered this frame. For example, speed 20 with 4 units
      // left and delta 0.05 gives t = 0.25. Reaching 1 snaps to the destination, so the dash never
      // overshoots.
      var t = Mathf.Clamp01(speed / l * BattleTime.deltaTime);
      if (t >= 1f)
      {
        transform.position = destination;
        break;
      }
      else
      {
        transform.position = Vector3.Lerp(p, destination, t);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(d), BattleTime.deltaTime * TurnSpeed);
      }

      yield return null;
    }

    ExitState();
  }
}
