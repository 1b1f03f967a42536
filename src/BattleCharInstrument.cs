/*
 * Option that replays its music particle effect each time it reappears, if its owner's team has a
 * music level above zero.
 */
using UnityEngine;

public class BattleCharInstrument : BattleCharOption
{
  public ParticleSystem musicEffect;

  protected override void OnInitialize()
  {
    onVisible += () =>
    {
      if (MusicTimer.Find(master.teamID).level > 0)
        musicEffect.Play();
    };
  }
}
