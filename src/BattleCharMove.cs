/*
 * Walks a party to a destination at its move speed, replacing any follow state and any move to a
 * different destination. Movement pauses while the state is disabled, the party cannot move, or it
 * is in base. On arrival, ExitState clears the moving animation flag.
 */
using System.Collections;
using UnityEngine;

public sealed class BattleCharMove : BattleCharState
{
  public Vector3 destination { get; private set; }

  public void Initialize(Vector3 destination)
  {
    foreach (var o in GetComponents<BattleCharFollow>())
      DestroyImmediate(o);

    foreach (var o in GetComponents<BattleCharMove>())
    {
      if (o == this)
        continue;

      // A move to the same point already exists, so the new component removes itself and the old
      // one stays.
      if (o.destination == destination)
      {
        DestroyImmediate(this);
        return;
      }
      else
      {
        DestroyImmediate(o);
      }
    }

    // Already at the destination, so the state ends at once, except in base, where it waits and
    // finishes after leaving.
    if (destination == transform.position && !party.isInBase)
    {
      ExitState();
      return;
    }

    this.destination = destination;
  }

  public override void ExitState()
  {
    if (currentChar)
      currentChar.mainAnimator.SetBool("moving", false);

    DestroyImmediate(this);
  }

  private IEnumerator Start()
  {
    for (; ; )
    {
      if (!enabled || !party.isMovable || party.isInBase)
      {
        yield return null;
        continue;
      }

      if (currentChar)
        currentChar.mainAnimator.SetBool("moving", true);

      var p = transform.position;
      var d = destination - p;
      var l = d.magnitude;
      if (l == 0f)
        break;

      // moveSpeed is read every frame, so changes such as the laser penalty apply mid-walk. A t of
      // 1 snaps to the destination without overshooting.
      var t = Mathf.Clamp01(party.status.moveSpeed / l * BattleTime.deltaTime);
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
