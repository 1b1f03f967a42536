/*
 * Base for timed traps: Initialize parents the trap under its team and sets its lifetime, Update
 * counts that lifetime down and calls OnUpdate while it lasts, and on expiry the controlling
 * instance calls Die, which by RPC starts DieCoroutine on every instance. Subclasses supply the
 * three abstract steps.
 */
using System.Collections;
using UnityEngine;
using JALDADOR;

[RequireComponent(typeof(NetworkView))]
[SelectionBase]
public abstract class TrapObjectBehaviour : MonoBehaviour
{
    public bool isUnderControl
    {
        get
        {
            // With networking off, as in the modes below LocalMultiCPU, every trap is controlled
            // locally.
            return ! networkView.enabled || networkView.isMine;
        }
    }

    public int timeRemain
    {
        get
        {
            // Rounds up, so 2.1 seconds left reads as 3.
            return Mathf.CeilToInt(timeRemain_);
        }
    }
    
    public bool isAlive
    {
        get
        {
            return timeRemain_ > 0f;
        }
    }

    public PartyBehaviour summoner
    {
        get;
        private set;
    }

    public BattleChar summonerChar
    {
        get;
        private set;
    }

    private float timeRemain_;

    protected BattleManager batman
    {
        get;
        private set;
    }

    protected abstract void OnInitialize();
    protected abstract void OnUpdate();
    protected abstract IEnumerator DieCoroutine();

    void Awake()
    {
        batman = BattleManager.instance;

        if ((int)batman.battleData.gameMode < (int)BattleManager.GameMode.LocalMultiCPU)  networkView.enabled = false;
        else networkView.group = (int)BattleManager.RPCGroup.Host;
    }

    /// <summary>
    /// Must be called after spawning; until then summoner and timeRemain_ are unset, and isAlive is
    /// false so Update does nothing.
    /// </summary>
    public void Initialize(PartyBehaviour summoner, int charID, float time)
    {
        {
            transform.SetParent(batman.teamRoot[summoner.teamID], false);
            timeRemain_ = time;
            
            this.summoner = summoner;
            this.summonerChar = summoner.GetCharByIndex(charID);

            OnInitialize();
        }
    }

    void Update()
    {
        if (batman.isGameOver || ! isAlive) return;

        timeRemain_ -= BattleTime.deltaTime;
        // On non-controlling instances the countdown only stops updates; DieCoroutine waits for
        // the controller's RPC.
        if (timeRemain_ > 0f)
        {
            OnUpdate();
        }
        else if (isUnderControl)
        {
            Die();
        }
    }

    public void Die()
    {
        timeRemain_ = 0f;

        //ゲームオーバーをRPC
        if (isUnderControl) this.RPC(OnGameOver, RPCMode.All);
    }
    
    //REMOTECALL
    [RPC]
    private void OnGameOver()
    {
        timeRemain_ = 0f;
        StartCoroutine(DieCoroutine());
    }
}
