/*
 * Team-level AI base. Execute replaces any strategy already on the AI manager and maps each ally
 * to its current tactics component; subclasses read that dictionary and update it as they assign
 * new tactics.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AIStrategy : MonoBehaviour {
	protected AIStrategy(){
	}

	protected AIManager aiman{ get; private set; }
	protected BattleManager batman{ get; private set; }
	protected Dictionary<PartyBehaviour, AITactics> tactics{ get; private set; }

	public static T Execute<T>(AIManager aiman) where T : AIStrategy
	{
		foreach(AIStrategy oldOne in aiman.GetComponents<AIStrategy>()){
			Destroy(oldOne);
		}
		JALDADOR.Utils.Log("Execute strategy: " + typeof(T).ToString());
		var executed = aiman.gameObject.AddComponent<T> ();
		executed.aiman = aiman;
		executed.batman = BattleManager.instance;
		// Allies without a tactics component map to null here.
		executed.tactics = new Dictionary<PartyBehaviour, AITactics>(aiman.allies.Length);
		foreach (var ally in aiman.allies) {
			executed.tactics[ally] = ally.GetComponent<AITactics>();
		}
		return executed;
	}

	void OnDestroy()
	{
	}

	private void OnGameOver()
	{
		Destroy (this);
	}
}
