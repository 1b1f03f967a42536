using UnityEngine;

/// <summary>
/// Ends the flight a card starts with AddVeryTimedDebuffMove once its time is up. It counts frame
/// time, since the flight runs while the battle clock stands still.
/// </summary>
public sealed class BuffBoundHoming : BuffBase
{
    float frameTimeRemain;

    protected override void OnInitialize()
    {
        frameTimeRemain = timeRemain;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (victimParty)
            victimParty.SetVelocity(Vector3.zero);
    }

    void Update()
    {
        frameTimeRemain -= Time.deltaTime;
        if (frameTimeRemain <= 0)
            Dismiss();
    }
}
