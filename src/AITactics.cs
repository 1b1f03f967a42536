/*
 * Per-party tactics base. Each Update it advances a speca timer and calls OnUpdate. When no
 * AIState is active, it enables the next queued state or asks the subclass for one through
 * ThinkNewState. Most order helpers make a new state current and queue a disabled wait behind it,
 * so lower difficulties pause between actions. Destroying the tactics cancels the current and
 * queued states.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public abstract class AITactics : MonoBehaviour {
	AIState currentState;
	float specaOrderTimer;

	protected AITactics(){
	}

	public static T Execute<T>(AIManager aiman, PartyBehaviour party) where T : AITactics
	{
		// A party keeps one tactics component; existing ones are destroyed first.
		foreach(var t in party.GetComponents<AITactics>())
		{
			Destroy(t);
		}
		JALDADOR.Utils.Log("\tExecute tactics: " + typeof(T).ToString() + " on " + party.name);
		var executed = party.gameObject.AddComponent<T> ();
		executed.aiman = aiman;
		executed.batman = BattleManager.instance;
		executed.party = party;
		return executed;
	}

	protected AIManager aiman{ get; private set; }
	protected BattleManager batman{ get; private set; }
	protected PartyBehaviour party{ get; private set; }

	protected virtual void OnUpdate()
	{
	}

	void OnDestroy()
	{
		if (currentState) {
			currentState.Cancel ();
		}
		while (stateQueue.Count > 0) {
			stateQueue.Dequeue ().Cancel ();
		}
	}

	readonly Queue<AIState> stateQueue = new Queue<AIState> ();

	void QueueDelayByDifficulty()
	{
		// Difficulty d strictly between 0 and DifficultyMax adds a 1/d second pause, e.g. 0.5
		// seconds at 2. The wait starts disabled so it runs only after Update dequeues and enables
		// it.
		if (0 < aiman.difficulty && aiman.difficulty < AIManager.DifficultyMax) {
			var waiting = AIState.Execute<AIStateWait> (aiman, party);
			waiting.time = 1f / (float)aiman.difficulty;
			waiting.enabled = false;
			stateQueue.Enqueue (waiting);
		}
	}
	
	protected void WaitForSeconds(float time)
	{
		var waiting = AIState.Execute<AIStateWait> (aiman, party);
		waiting.time = time;
		this.currentState = waiting;
	}

	protected void MoveToRandomPosition(Vector3 center, float range)
	{
		var moveTo = AIState.Execute<AIStateMoveTo> (aiman, party);
		// Offset takes sin and cos of two separate random angles, scaled by one random length from
		// 1 to range, then is clamped into the field.
		Vector3 destination = center + new Vector3 (Mathf.Sin (UnityEngine.Random.Range (0, Mathf.PI * 2)), 0, Mathf.Cos (UnityEngine.Random.Range (0, Mathf.PI * 2))) * UnityEngine.Random.Range (1f, range);
		BattleManager.ClampInField(ref destination);
		moveTo.destination = destination;
		
		this.currentState = moveTo;
		stateQueue.Clear ();
		QueueDelayByDifficulty ();
	}

	protected void HealInBase(int goal)
	{
		var state = AIState.Execute<AIStateHealInBase> (aiman, party);
		state.goal = goal;
		this.currentState = state;
		stateQueue.Clear ();
		QueueDelayByDifficulty ();
	}

	protected void AttackTarget(PartyBehaviour target)
	{
		var state = AIState.Execute<AIStateAttack> (aiman, party);
		state.target = target;
		this.currentState = state;
		stateQueue.Clear ();
		QueueDelayByDifficulty ();
	}

	protected void SiegeTarget(OutpostBehaviour target)
	{
		var state = AIState.Execute<AIStateSiege> (aiman, party);
		state.target = target;
		this.currentState = state;
		stateQueue.Clear ();
		QueueDelayByDifficulty ();
	}

	protected bool specaOrderChance{
		get{
			// Threshold is 10 minus difficulty / 2 seconds, e.g. 9 at difficulty 2. A true read
			// resets the timer.
			if (specaOrderTimer > 10 - aiman.difficulty / 2) {
				specaOrderTimer = 0f;
				return true;
			}
			return false;
		}
	}

	void Update()
	{
		// Dead or uncontrollable parties neither advance the timer nor pick new states.
		if (party.isDead || !party.isControllable) {
			return;
		}

		specaOrderTimer += BattleTime.deltaTime;

		OnUpdate ();

		if (!currentState) {
			if(stateQueue.Count > 0){
				currentState = stateQueue.Dequeue();
				currentState.enabled = true;
			}else{
				ThinkNewState ();
			}
		}
	}

	protected abstract void ThinkNewState ();

	private void OnGameOver()
	{
		Destroy (this);
	}
}
