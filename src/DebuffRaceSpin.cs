using UnityEngine;

/// <summary>
/// ミッシングパワー: the victim spins on the spot, turning once a second, and cannot move.
/// </summary>
public sealed class DebuffRaceSpin : DebuffDontMove
{
    const float TurnSpeed = 360;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        onUpdate += OnUpdate;
    }

    void OnUpdate()
    {
        if (victimParty)
            victimParty.leaderCharRoot.transform.Rotate(0, TurnSpeed * BattleTime.deltaTime, 0);
    }
}
