/*
 * Stuns a party for half a second as an exclusive state. When the destination differs
 * horizontally, it pushes the party there with an easing tween; otherwise it just waits out the
 * time. Start waits until both the tween and the timer are done, and ExitState stops the stun
 * effect and removes any remaining tween.
 */
using System.Collections;
using UnityEngine;

public sealed class BattleCharKnockBack : ExclusiveBattleCharState
{
  private const float Duration = 0.5f;

  public void Initialize(Vector3 destination)
  {
    party.stunFx.Play();

    party.AssignExclusiveState(this);

    if (currentChar)
      currentChar.mainAnimator.SetBool("moving", false);

    // Only x and z are compared, so a purely vertical difference counts as no movement.
    if (transform.position.x != destination.x || transform.position.z != destination.z)
    {
      tween = iTween.MoveTo(gameObject, iTween.Hash(
          "position", destination,
          "easetype", iTween.EaseType.easeOutQuart,
          "time", Duration));
    }
    else
    {
      endTime = BattleTime.time + Duration;
    }
  }

  private iTween tween;
  private float endTime; // no movement case

  public override void ExitState()
  {
    party.stunFx.Stop();

    if (tween)
      Destroy(tween);

    DestroyImmediate(this);
  }

  private IEnumerator Start()
  {
    // On the tween path endTime stays 0, so only the tween's lifetime matters.
    while (tween || BattleTime.time < endTime)
      yield return null;

    ExitState();
  }
}
