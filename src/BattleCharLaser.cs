/*
 * Holds a party in the laser-charging state. It lowers the party's speed by 10 while active,
 * spawns a charge effect and an aim sight, and keeps the party revealed every frame. The charge
 * sound pauses while the party is frozen or the component is disabled, and otherwise plays at the
 * current effect volume. ExitState restores the speed, destroys the sight, and either stops the
 * charge effect in place or destroys it.
 */
using UnityEngine;

public sealed class BattleCharLaser : BattleCharState
{
  public LineRenderer laserSight { get; private set; }

  private const int speedPenalty = 10;

  private GameObject chargeFx;
  private GameObject sightFx;

  /// <summary>
  /// laserPrefab[0] is the charge effect on the character, laserPrefab[1] the sight (a
  /// LineRenderer) that SkillLaser stretches and turns toward the aim.
  /// </summary>
  public void Initialize(Quaternion rotation)
  {
    // Taken back in ExitState.
    party.status.extraSPD -= speedPenalty;

    chargeFx = (GameObject)Instantiate(party.laserPrefab[0]);
    party.AddFx(chargeFx, false);

    sightFx = (GameObject)Instantiate(party.laserPrefab[1]);
    party.AddFx(sightFx, true);
    laserSight = sightFx.GetComponentInChildren<LineRenderer>();
    laserSight.transform.rotation = rotation;
  }

  public override void ExitState()
  {
    party.status.extraSPD += speedPenalty;

    if (sightFx)
    {
      party.RemoveFx(sightFx);
      Destroy(sightFx);
    }

    if (chargeFx)
    {
      party.RemoveFx(chargeFx);
      // For a living party the charge object is kept, with its particles and sound stopped. It is
      // destroyed outright only after death.
      if (party.isAlive)
      {
        chargeFx.GetComponentInChildren<ParticleSystem>().Stop();
        chargeFx.audio.Stop();
      }
      else
      {
        Destroy(chargeFx);
      }
    }

    DestroyImmediate(this);
  }

  private void OnDisable()
  {
    if (chargeFx)
      chargeFx.audio.Pause();
  }

  private void Update()
  {
    party.Reveal();

    if (chargeFx)
    {
      if (party.isFreezing)
        chargeFx.audio.Pause();
      else
      {
        if (!chargeFx.audio.isPlaying)
          chargeFx.audio.Play();
        // Refreshed every frame so volume changes apply during a charge.
        chargeFx.audio.volume = SoundManager.volumeSE * SoundManager.masterVolume;
      }
    }
  }
}
