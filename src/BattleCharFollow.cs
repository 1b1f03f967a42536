/*
 * Keeps a party near a target actor, replacing any move state and any follow of a different
 * target. It uses a band around the range: the party stops once within range minus 0.25 and
 * resumes only past range plus 0.25, so it does not jitter at the edge. Each step closes in at
 * move speed but never nearer than range minus 0.26. The state exits once the target stops being
 * selectable.
 */
using UnityEngine;

public sealed class BattleCharFollow : BattleCharState
{
  private const float PartyFollowDistance = 3f;
  private const float LeaderFollowDistance = 1.5f;
  private const float OutpostFollowDistance = 1.5f;

  private float closeRange;
  private float sqrCloseRange;
  private float sqrOpenRange;

  public BattleActor target { get; private set; }

  public bool isInRange { get; private set; }

  public void Initialize(BattleActor target)
  {
    if (!target || !party)
      return;

    foreach (var o in GetComponents<BattleCharMove>())
      DestroyImmediate(o);

    foreach (var o in GetComponents<BattleCharFollow>())
    {
      if (o == this)
        continue;

      if (o.target == target)
      {
        // A follow of the same target already exists, so the new component removes itself and the
        // old one stays.
        DestroyImmediate(this);
        return;
      }
      else
      {
        DestroyImmediate(o);
      }
    }

    // 1.5 when the target is this party itself or an outpost, 3 otherwise.
    var distanceRange = PartyFollowDistance;
    if (target == party)
    {
      distanceRange = LeaderFollowDistance;
    }
    else if (target is OutpostBehaviour)
    {
      distanceRange = OutpostFollowDistance;
    }

    this.target = target;
    // For example, with range 3 the party stops at 2.75, restarts past 3.25, and never steps
    // nearer than 2.74.
    closeRange = distanceRange - 0.26f;
    sqrCloseRange = Mathf.Pow(distanceRange - 0.25f, 2f);
    sqrOpenRange = Mathf.Pow(distanceRange + 0.25f, 2f);

    if (party.isAlive)
    {
      var distvec = target.position - party.position;
      var sqrDistance = distvec.sqrMagnitude;
      if (sqrDistance < sqrOpenRange)
      {
        isInRange = true;
        if (party.isMovable && currentChar)
          currentChar.mainAnimator.SetBool("moving", false);
      }
    }
  }

  public override void ExitState()
  {
    if (currentChar)
      currentChar.mainAnimator.SetBool("moving", false);

    DestroyImmediate(this);
  }

  private void Update()
  {
    // Checked before the enabled test, so a disabled follow still ends when its target goes.
    if (!target.IsSelectable(party.teamID))
    {
      ExitState();
      return;
    }

    if (!enabled || !party.isMovable)
      return;

    var tp = target.position;
    var p = transform.position;
    var d = tp - p;
    var sl = d.sqrMagnitude;

    if (!isInRange)
    {
      if (sl <= sqrCloseRange)
      {
        isInRange = true;
        if (currentChar)
          currentChar.mainAnimator.SetBool("moving", false);
      }
    }
    else if (sl >= sqrOpenRange)
    {
      isInRange = false;
    }

    if (isInRange)
      return;

    if (currentChar)
      currentChar.mainAnimator.SetBool("moving", true);

    var l = Mathf.Sqrt(sl);
    // t is the smaller of the fraction that lands exactly closeRange from the target and the
    // fraction that move speed allows. For example, at 5 away with closeRange 2.74, speed 10 and
    // delta 0.1, min(0.452, 0.2) gives 0.2, one unit.
    var t = Mathf.Min(1f - (closeRange / l), party.status.moveSpeed / l * BattleTime.deltaTime);
    transform.position = Vector3.Lerp(p, tp, t);
    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(d), BattleTime.deltaTime * TurnSpeed);
  }
}
