/*
 * A ring trap that slides across the field in straight legs, bounces off the field edge, and on
 * the controlling instance damages the first enemy it touches and then dies. UpdateDestination
 * plans each leg and SetDestination stores it, called locally at start and by RPC on every
 * instance afterwards. OnUpdate moves the ring along the stored leg on every instance, and on the
 * controller plans the next leg on arrival.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using JALDADOR;

public partial class MoriyaRingBehaviour : TrapObjectBehaviour
{
    public float size;
    public float speed;
    public AudioClip fireSE;
    public AudioClip boundSE;
    public ParticleSystem ring;
    public ParticleSystem trail;

    Vector3 startPos;
    Vector3 nextDest;
    float nextUpdateTime;
    float duration;

    int damage;
    float sqrRange;

    float moveSpeed;
    Vector3 forward;

    GameObject hitFxPrefab;
    bool updating;
    bool dieing;
    
    protected override void OnInitialize()
    {
        SoundManager.PlaySE(fireSE);

        trail.startColor = summoner.teamColor;

        // For example INT 20 gives 25 + 20 = 45 damage.
        damage = Mathf.FloorToInt(25f + summoner.status.INT * 1.0f);
        sqrRange = Mathf.Pow(size, 2f);

        // For example speed 10 gives 2.5 + 2.5 = 5 units per second.
        moveSpeed = 2.5f + speed * 0.25f;
        forward = transform.forward;

        hitFxPrefab = summonerChar.specaFx[2];

        UpdateDestination(false);
    }

    void UpdateDestination(bool sync)
    {
        // Set while a leg is being planned and cleared by SetDestination, so OnUpdate does not
        // plan again while the RPC is still on its way.
        updating = true;

        var startPos = transform.position;              //直線の始点
        var nextDestDir = forward * 100f;               //プレイヤーの正面方向にフィールドの端が来るまでに必要なベクトル
        switch (BattleManager.ClampInField(startPos, ref nextDestDir))
        {
        // The flip only affects the next leg; this leg still uses nextDestDir as ClampInField left
        // it through the ref argument.
        case ReflectDir.XAxis: forward.x *= -1; break;  //左右方向に跳ね返るはずだから前後方向のベクトルを反転
        case ReflectDir.ZAxis: forward.z *= -1; break;  //前後方向に跳ね返るはずだから左右方向のベクトルを反転
        }
        
        var nextDest = startPos + nextDestDir;             //戻り地点

        //後半が今回の続行時間
        duration = nextDestDir.magnitude / moveSpeed;
        // Travel time is leg length over moveSpeed; a 20-unit leg at 5 units per second lasts 4
        // seconds.
        var nextUpdateTime = BattleTime.time + duration;

        if (sync)   this.RPC(SetDestination, RPCMode.All, startPos, nextDest, nextUpdateTime, duration);
        else        SetDestination(startPos, nextDest, nextUpdateTime, duration);
    }

    //REMOTECALL
    [RPC]
    private void SetDestination(Vector3 startPos, Vector3 nextDest, float nextUpdateTime, float duration)
    {
        updating = false;

        this.startPos = startPos;
        this.nextDest = nextDest;
        this.nextUpdateTime = nextUpdateTime;
        this.duration = duration;

        SoundManager.PlaySE(boundSE);
    }

    protected override void OnUpdate()
    {
        if (isUnderControl)
        {
            var pos = transform.position;
            var enemies = batman.AllParties(1 - summoner.teamID).Where(p => p.isAlive && (p.position - pos).sqrMagnitude <= sqrRange);
            foreach (var p in enemies)
            {
                p.Damage(summoner, damage, false);
                
                this.RPC(HitFx, RPCMode.All, p.position);

                // Only the first enemy found is hit, because the ring dies and returns at once.
                Die();
                return;
            }
        }


        if (nextUpdateTime <= BattleTime.time)
        {
            transform.position = nextDest;  //目的地についたことにする
            if (isUnderControl && ! updating) UpdateDestination(true);  //折り返す
        }
        else
        {
            // rate falls from 1 to 0 as the leg runs, so the Lerp carries the ring from startPos
            // toward nextDest.
            float rate = Mathf.Clamp01((nextUpdateTime - BattleTime.time) / duration);
            transform.position = Vector3.Lerp(nextDest, startPos, rate);
        }
    }

    protected override IEnumerator DieCoroutine()
    {
        // The ring is cleared at once while the trail is left to fade; the object is destroyed
        // only when no trail particles remain.
        ring.Stop();
        ring.Clear();

        while(trail.particleCount > 0) yield return null;

        UnityEngine.Object.Destroy(gameObject);
    }
}
