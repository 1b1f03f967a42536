using UnityEngine;

/// <summary>
/// A freeze timed in frame time, so it also runs out while the battle clock stands still during a
/// spell card.
/// </summary>
public sealed class DebuffVeryTimedFreeze : DebuffFreeze
{
    float frameTimeRemain;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        frameTimeRemain = timeRemain;
    }

    void Update()
    {
        frameTimeRemain -= Time.deltaTime;
        if (frameTimeRemain <= 0)
            Dismiss();
    }
}
