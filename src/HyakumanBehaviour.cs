/*
 * A trap that lobs a fireball from above the summoner to the target sight and explodes where it
 * lands. OnInitialize derives a velocity that covers the horizontal distance in the trap's
 * remaining time. It also sets a vertical speed that a constant deceleration reverses halfway
 * through, so the ball rises and then falls back to launch height. Each frame OnUpdate moves the
 * ball and adjusts the timer rings, and it calls Die once the ball drops below launch height.
 * DieCoroutine then damages every live party within size of the trap's position.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class HyakumanBehaviour : TrapObjectBehaviour
{
    public GameObject fireball, targetSight, targetTimerIn, targetTimerOut;
    public AudioClip fireSE, throwSE, exploSE;

    public float size = 6.0f, height = 20.0f;

    private float sqrRange;
    private Vector3 basePos, velocity;
    private int damage;
    private float duration, elapsed, yAccel;
    private GameObject dieFxPrefab;

    protected override void OnInitialize()
    {
        sqrRange = size * size;
        basePos = summoner.position + Vector3.up * 3.0f;
        fireball.transform.position = basePos;
        damage = 550 + summoner.status.ATK * 4;

        duration = timeRemain;
        velocity = (targetSight.transform.position - basePos) / duration;
        velocity.y = height;
        // With height 20 and duration 4, yAccel is 10, so the vertical speed reaches zero at 2
        // seconds and -20 at 4 seconds.
        yAccel = velocity.y / (duration / 2.0f);

        targetSight.particleSystem.startColor = summoner.teamColor / 2.0f;
        targetTimerIn.renderer.material.SetColor("_TintColor", Color.clear);
        targetTimerOut.renderer.material.SetColor("_TintColor", Color.clear);

        dieFxPrefab = summonerChar.specaFx[1];

        SoundManager.PlaySE(fireSE);
        StartCoroutine(ThrowSECoroutine());
    }

    /// <summary>
    /// The throw sound waits until battle time resumes.
    /// </summary>
    private IEnumerator ThrowSECoroutine()
    {
        while (BattleTime.isPaused) yield return null;
        SoundManager.PlaySE(throwSE);
    }

    protected override void OnUpdate()
    {
        // The inner ring grows from 0 to 0.98 and the outer ring shrinks from 2.98 to 0.98, so
        // they meet when elapsed reaches duration.
        var scale = 0.98f * elapsed / duration;
        targetTimerIn.transform.localScale = new Vector3(scale, 0.5f, scale);
        scale = 2.98f - 2.0f * elapsed / duration;
        targetTimerOut.transform.localScale = new Vector3(scale, 0.5f, scale);

        var col = summoner.teamColor * (elapsed / duration);
        col.a = 1.0f;
        targetTimerIn.renderer.material.SetColor("_TintColor", col);
        targetTimerOut.renderer.material.SetColor("_TintColor", col);

        fireball.transform.Translate(velocity * BattleTime.deltaTime);
        // elapsed advances only while the ball is at or above launch height.
        if (fireball.transform.position.y >= basePos.y)
        {
            elapsed += BattleTime.deltaTime;
            velocity.y -= yAccel * BattleTime.deltaTime;
        }
        else
        {
            fireball.SetActive(false);
            targetSight.SetActive(false);
            Die();
        }
    }

    protected override IEnumerator DieCoroutine()
    {
        var pos = transform.position;
        Instantiate(dieFxPrefab, pos, Quaternion.identity);
        SoundManager.PlaySE(exploSE);
        // Only the controlling side deals the blast, so each hit is applied once.
        if (isUnderControl)
        {
            // The blast is centred on the trap's position, not on the fireball. There is no team
            // check, so the summoner's own team can be hit.
            foreach (var target in batman.allParties.Where(p => p.isAlive && (p.position - pos).sqrMagnitude < sqrRange))
            {
                target.Damage(this, damage, false);
                // The hits are spread over frames, with one wait after each party.
                yield return BattleTime.WaitForSeconds(BattleTime.deltaTime);
            }
        }
        Destroy(gameObject);
    }
}
