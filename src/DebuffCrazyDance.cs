using UnityEngine;

/// <summary>
/// 天宇受売命: the victim dances on the spot, turning two times a second, and cannot attack.
/// </summary>
public sealed class DebuffCrazyDance : DebuffDontMove
{
    const float TurnSpeed = 720;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        victim.dontAttack = true;
        onUpdate += OnUpdate;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        // Another attack-blocking effect keeps the flag.
        if (!IsExistOther<DebuffCrazyDance>() && !IsExistOther<BuffDontAttack>() &&
            !IsExistOther<BuffMissingPower>() && !IsExistOther<BuffHydroCamo>())
            victim.dontAttack = false;

        base.OnDestroy();
    }

    void OnUpdate()
    {
        if (victimParty)
            victimParty.leaderCharRoot.transform.Rotate(0, TurnSpeed * BattleTime.deltaTime, 0);
    }
}
