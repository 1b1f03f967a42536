/*
 * A barrier effect that places a ring over each live outpost. Over four seconds of frame time it
 * fades every ring's alpha in, holds it, and fades it out.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxOugimaiBarrier : MonoBehaviour
{
    public Renderer[] barrier;

    private IEnumerator Start()
    {
        var batman = BattleManager.instance;
        for (int team = 0; team < BattleManager.TeamSize; ++team)
        {
            for (int station = 0; station < BattleManager.PartySize; ++station)
            {
                // Index 0 maps to no outpost; the entries from 1 onward follow team-major order.
                // For example, with PartySize 3, team 1 station 2 uses index 1 + 3 + 2 = 6.
                var rend = barrier[1 + team * BattleManager.PartySize + station];
                var outpost = batman.outposts[team, station];
                if (outpost && outpost.isAlive)
                {
                    rend.transform.position =  outpost.position;
                    rend.transform.localScale = Vector3.one * outpost.outerRingSize * 2.0f;
                }
                else rend.gameObject.SetActive(false);
            }
        }

        // The tint colour of index 0 sets the alpha for every ring.
        var color = barrier[0].material.GetColor("_TintColor");

        float elapsed = 0.0f;
        for (; elapsed <= 1.0f; )
        {
            elapsed += Time.deltaTime;

            // The alpha ramps from 0 to 0.25, with a fast flicker of ±0.05.
            color.a = 0.25f * elapsed + 0.05f * Mathf.Sin(elapsed * 100.0f); 
            foreach (var b in barrier) b.material.SetColor("_TintColor", color);

            yield return null;
        }

        for (; elapsed <= 3.0f; )
        {
            elapsed += Time.deltaTime;

            color.a = 0.25f + 0.05f * Mathf.Sin(elapsed * 100.0f);
            foreach (var b in barrier) b.material.SetColor("_TintColor", color);

            yield return null;
        }

        for (; elapsed <= 4.0f; )
        {
            elapsed += Time.deltaTime;

            // The alpha falls from 0.25 back to 0 at four seconds, keeping the same flicker.
            color.a = 0.25f * (4.0f - elapsed) + 0.05f * Mathf.Sin(elapsed * 100.0f);
            foreach (var b in barrier) b.material.SetColor("_TintColor", color);

            yield return null;
        }
    }
}
