/*
 * Base for party character states: Awake caches the parent's PartyBehaviour, and subclasses must
 * implement ExitState.
 */
using UnityEngine;

public abstract class BattleCharState : MonoBehaviour {
	
	protected const float TurnSpeed = 1080.0f;
	
	protected PartyBehaviour party {
		get; private set;
	}
	protected BattleChar currentChar {
		get { return GetComponentInChildren<BattleChar>(); }
	}
	
	public abstract void ExitState();
	
	private void Awake() {
		party = transform.parent.GetComponent<PartyBehaviour>();
	}
}
