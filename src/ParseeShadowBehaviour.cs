/*
 * A summoned shadow that follows its summoner, chases and shoots enemies with a particle turret,
 * and punishes whoever kills it. The controlling instance searches for targets every two seconds
 * and starts attacks, telling every instance through the SetTarget and BeginAttack RPCs. Each
 * instance then turns and fires the turret while isAttacking freezes movement, but only the
 * controller runs DamageCoroutine to apply the hit. On death OnDead hits the killer and queues a
 * CounterDamageSequence for the visuals.
 */
using PathologicalGames;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using JALDADOR;
public class ParseeShadowBehaviour : CreatureBehaviour
{
    /// <summary>
    /// Compared with a squared distance, so without a target the shadow stops within 5 units of its
    /// summoner.
    /// </summary>
    const float MoveRange = 25f;
    const float SearchInterval = 2f;

    public Animator mainAnimator;
    public ParticleSystem turret;
    public GameObject counterFx;
    public AudioClip shotSE;

    BattleActor target;

    GameObject damageFxPrefab;

    float nextSearchTime;
    float lastAttackTime;

    bool isAttacking;

    public override Vector3 forward
    {
        get
        {
            return transform.forward;
        }
    }

    protected override void OnInitialize()
    {
        status = new Status(
            summoner.status.MaxHP / 2,
            summoner.status.ATK,
            summoner.status.INT,
            summoner.status.RNG,
            summoner.status.SPD);
        
        turret.startColor = teamColor;

        // Backdating the last attack by one fire interval lets the first attack happen as soon as
        // a target is in range.
        lastAttackTime = BattleTime.time - summoner.status.fireInterval;

        damageFxPrefab = summonerChar.specaFx[1];

        onDead += OnDead;
    }

    protected override void OnUpdate()
    {
        if (BattleTime.isPaused || isAttacking) return;


        if (summoner.isAlive)
        {
            var targetPos = (target ? target.position : summoner.position);
            var pos = transform.position;
            var direction = targetPos - pos;
            float sqrDist = direction.sqrMagnitude;

            // With a target it stops when closer than attackRange - 1, one unit inside the range
            // the attack check uses.
            if (sqrDist < (target ? Mathf.Pow(summoner.status.attackRange - 1f, 2f) : MoveRange))
            {
                //攻撃可能範囲内に入った
                mainAnimator.SetBool("moving", false);
            }
            else if(! dontMove)
            {
                //移動
                mainAnimator.SetBool("moving", true);

                float dist = Mathf.Sqrt(sqrDist);
                // The first term keeps the shadow 0.5 units short of targetPos; the second is this
                // frame's step. At dist 10, moveSpeed 5 and deltaTime 0.02 it is min(0.95, 0.01),
                // a 0.1-unit step.
                float rate = Mathf.Min(1f - 0.5f / dist, summoner.status.moveSpeed / dist * BattleTime.deltaTime);
                transform.position = Vector3.Lerp(pos, targetPos, rate);

                //目標の方を向く
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), BattleTime.deltaTime * TurnSpeed);
            }
        }

        //攻撃オーダーなわけで完結できる部分以外はここに入れないでね
        if (isUnderControl)
        {
            if (target && lastAttackTime + summoner.status.fireInterval < BattleTime.time)    //攻撃可能かチェック
            {
                if ((target.position - position).sqrMagnitude <= Mathf.Pow(summoner.status.attackRange, 2f))               //射程距離内かチェック
                {
                    lastAttackTime = BattleTime.time;
                    this.RPC(BeginAttack, RPCMode.All, target.actorID);
                    // Only the controller applies damage; other instances just play the attack
                    // through the RPC.
                    StartCoroutine(DamageCoroutine(target as PartyBehaviour));
                    return;
                }
            }

            if (BattleTime.time >= nextSearchTime)
            {
                // nextSearchTime starts at zero, so the first search runs on the first controlled
                // update; adding the interval keeps searches on a 2-second grid.
                nextSearchTime += SearchInterval;
                var sqrSearchRange = Mathf.Pow(summoner.status.attackRange + 5f, 2f);
                var enemies = summoner.otherParties.Where(o =>
                    o.party.teamID != teamID && o.party.IsSelectable(teamID)
                    && o.sqrDistance < sqrSearchRange
                ).Select(o => o.party);

                var newTarget = enemies.FirstOrDefault();
                // An RPC is sent only when the target changes, with -1 meaning no target.
                if (newTarget != target)
                {
                    if(newTarget == null)   this.RPC(SetTarget, RPCMode.All, -1);
                    else                    this.RPC(SetTarget, RPCMode.All, newTarget.actorID);
                }
            }
        }
    }

    //REMOTECALL
    [RPC]
    void SetTarget(int actorID)
    {
        target = batman.GetBattleActorByID(actorID);
    }

    //REMOTECALL
    [RPC]
    void BeginAttack(int actorID)
    {
        SetTarget(actorID);
        StartCoroutine(AttackCoroutine());
        StartCoroutine(SoundCoroutine());
    }

    IEnumerator AttackCoroutine()
    {
        // While set, OnUpdate returns early, so the shadow neither moves, searches nor starts
        // another attack.
        isAttacking = true;

        mainAnimator.SetTrigger("attack");
        turret.Play();

        //予測用に前回座標を取っておく
        Vector3 lastTargetPos = target.position;

        float endTime = BattleTime.time + turret.startDelay + turret.duration;
        do
        {
            yield return null;

            if (! this.enabled) continue;

            // Losing the target ends aiming early; isAttacking is still cleared after the loop.
            if (target == null || ! target.IsSelectable(teamID)) break;

            //目標の方を向く
            var dirvec = target.position - transform.position;
            var sqrDistance = dirvec.sqrMagnitude;
            if (sqrDistance > 0.01f)
            {
                // The lead grows with squared distance: at 5 units the rate is 0.25, so a target
                // moving 4 units per second is led by 1 unit.
                var predictionRate = sqrDistance * 0.01f;
                var prediction = (target.position - lastTargetPos) / BattleTime.deltaTime * predictionRate;
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                    Quaternion.LookRotation(dirvec + prediction),
                    BattleTime.deltaTime * TurnSpeed);
            }

            lastTargetPos = target.position;
        }
        while (BattleTime.time < endTime);

        isAttacking = false;
    }

    IEnumerator SoundCoroutine()
    {
        yield return new WaitForSeconds(turret.startDelay);

        SoundManager.PlaySE(shotSE);
    }

    IEnumerator DamageCoroutine(PartyBehaviour enemy)
    {
        //弾速とかでやる
        //フレームあたりの移動距離 * フレーム数 > もしくは >= 距離

        float startTime = BattleTime.time;
        // Seconds per unit of distance, the inverse of the particle start speed.
        float bulletSpeed = 1f / turret.startSpeed;
        float distance = (enemy.position - transform.position).magnitude;
        // The hit lands after the start delay plus the travel time for the current distance,
        // recomputed each frame as the enemy moves; with delay 0.5, start speed 20 and distance 10
        // that is 1 second.
        while (BattleTime.time - startTime < turret.startDelay + bulletSpeed * distance)
        {
            yield return null;
            // If the enemy becomes unselectable while the shot is in flight, no damage is dealt.
            if (! enemy.IsSelectable(teamID)) yield break;
            distance = (enemy.position - transform.position).magnitude;
        }

        if (! enemy.isAlive) yield break;

        var zombie = enemy.GetComponent<BuffZombieFairy>();
        // An enemy carrying BuffZombieFairy has that buff invoked instead of taking damage.
        if (zombie) zombie.Invoke(this);
        else
        {
            bool isCritical = false;
            int damage = enemy.CalcDamage(summoner, ref isCritical);
            // The damage is credited to the shadow itself, not to the summoner.
            enemy.Damage(this, damage, isCritical);
        }
    }

    /// <summary>
    /// A party that kills the shadow takes its counter: damage of the shadow's MaxHP (half the
    /// summoner's), shown by the counter sequence. The card is ready again once the shadow is gone.
    /// </summary>
    void OnDead(BattleActor attacker)
    {
        var party = attacker as PartyBehaviour;
        if (party && ! batman.isGameOver)
        {
            // Only the controller applies the counter damage, but every instance queues the
            // sequence so all players see it; the cooldown reset below happens whatever killed the
            // shadow.
            if (isUnderControl) party.Damage(summoner, status.MaxHP, false);
            batman.QueueEvent(new CounterDamageSequence(counterFx, damageFxPrefab, summoner, party));
        }

        summonerChar.speca.SetCooldownTime(0f);
    }

    class CounterDamageSequence : BattleManager.IEventSequence
    {
        GameObject counterFx;
        GameObject damageFx;
        PartyBehaviour summoner;
        PartyBehaviour target;

        public CounterDamageSequence(GameObject counterFx, GameObject damageFx, PartyBehaviour summoner, PartyBehaviour target)
        {
            this.counterFx = counterFx;
            this.damageFx = damageFx;
            this.summoner = summoner;
            this.target = target;
        }

        public bool isDone
        {
            get;
            private set;
        }

        public System.Collections.IEnumerator Action()
        {
            var camera = BattleCamera.main;
            // The camera is held still for the whole sequence and released just before isDone is
            // set.
            camera.blockMove = true;
            
            var particles = counterFx.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in particles)
            {
                // Every child particle system of counterFx is moved to the summoner and restarted
                // from empty.
                p.transform.position = summoner.position;
                
                p.Stop();
                p.Clear();
                p.Play();
            }
            yield return new WaitForSeconds(2f);
            
            var damageFx = PoolManager.Pools["Character"].Spawn(this.damageFx, target.position, UnityEngine.Quaternion.identity);
            damageFx.transform.SetParent(target.transform, true);
            yield return new WaitForSeconds(2f);
            
            camera.blockMove = false;

            isDone = true;
        }
    }
}
