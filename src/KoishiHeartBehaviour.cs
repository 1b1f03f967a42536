using UnityEngine;
using System.Collections;
using JALDADOR;

public class KoishiHeartBehaviour : TrapObjectBehaviour
{
    public LineRenderer line;

    protected override void OnInitialize()
    {
        line.SetPosition(0, transform.position + Vector3.up);
        line.SetPosition(1, summoner.position + Vector3.up);
    }

    protected override void OnUpdate()
    {
        // The tether shows for the owner team while the summoner lives, or for anyone while the
        // summoner can be selected by the enemy team.
        if ((batman.battleData.IsOwnerTeam(summoner.teamID) && summoner.isAlive) || summoner.IsSelectable(1 - summoner.teamID))
        {
            line.enabled = true;
            line.SetPosition(1, summoner.position + Vector3.up);
            return;
        }
        line.enabled = false;
    }

    protected override IEnumerator DieCoroutine()
    {
        Destroy(gameObject);
        yield return null;
    }

    /// <summary>
    /// Time a heart takes to fly into the target when it disappears.
    /// </summary>
    const float DisappearTime = 0.5f;

    /// <summary>
    /// Sends the heart flying at velocity for time seconds on every client. Cards call it while
    /// battle time stands still, so it moves in frame time.
    /// </summary>
    public void SetVelocity(Vector3 velocity, float time)
    {
        this.RPC(SetVelocityRP, RPCMode.All, velocity, time);
    }

    //REMOTECALL
    [RPC]
    private void SetVelocityRP(Vector3 velocity, float time)
    {
        StartCoroutine(MoveCoroutine(velocity, time));
    }

    private IEnumerator MoveCoroutine(Vector3 velocity, float time)
    {
        for (float elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
        {
            transform.position += velocity * Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// The heart flies into target and is gone. Every client calls it for its own copy.
    /// </summary>
    public void Disappear(Vector3 target)
    {
        line.enabled = false;
        StartCoroutine(DisappearCoroutine(target));
    }

    private IEnumerator DisappearCoroutine(Vector3 target)
    {
        var start = transform.position;
        for (float elapsed = 0f; elapsed < DisappearTime; elapsed += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(start, target, elapsed / DisappearTime);
            yield return null;
        }
        Destroy(gameObject);
    }
}
