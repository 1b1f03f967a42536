using UnityEngine;
using System.Collections;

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
}
