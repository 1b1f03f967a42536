using UnityEngine;

/// <summary>
/// 時間つきの回転: for its time the holder spins on the spot, amount × 10 degrees a second (36
/// gives a turn a second); once position is set it stops spinning and faces that point. A party
/// turns its leader. On a music card's effect, where it comes with the prefab, setting caster keeps
/// the effect on that player. It turns in frame time, since cards run it while the battle clock
/// stands still.
/// </summary>
public sealed class TimedRotation : BuffEffect
{
    PartyBehaviour player;
    Vector3 target;
    bool hasTarget;

    public Vector3 position
    {
        get { return hasTarget ? target : turning.position; }
        set { target = value; hasTarget = true; }
    }

    public new PartyBehaviour caster
    {
        get { return player ? player : base.caster; }
        set { player = value; }
    }

    Transform turning
    {
        get { return victimParty ? victimParty.leaderCharRoot.transform : transform; }
    }

    protected override void OnInitialize()
    {
    }

    protected override void OnDestroy()
    {
    }

    void Update()
    {
        if (player)
            transform.position = player.position;

        if (hasTarget)
        {
            var look = target - turning.position;
            look.y = 0;
            if (look != Vector3.zero)
                turning.rotation = Quaternion.LookRotation(look);
        }
        else
        {
            turning.Rotate(0, amount * 10 * Time.deltaTime, 0);
        }
    }
}
