/*
 * Keeps a party sieging one outpost. Initialize makes the party follow the target. On the machine
 * controlling the party, Update broadcasts RPCs that attach a fresh BattleCharSiege to the leader
 * when the party is in range and free to act, replace it when done, or detach it. If the party
 * stops following the target, the component is destroyed on all peers, and OnDestroy stops the
 * follow if it still aims at the target.
 */
using UnityEngine;

public class SiegeAttackBehaviour : MonoBehaviour {
	private PartyBehaviour party;
	private BattleCharSiege siegeState;

	public OutpostBehaviour target { get; private set; }
	/// <summary>
	/// Uses Unity's object-to-bool test: true while a siege state is attached.
	/// </summary>
	public bool isAttacking { get { return this.siegeState; } }
	public float chargedRatio { get { return this.siegeState ? this.siegeState.chargedRatio : 0f; } }

	public void Disturb(float amount) {
		if (this.siegeState) {
			this.siegeState.Disturb(amount);
		}
	}

	public void Initialize(OutpostBehaviour target) {
		this.target = target;
		this.party = this.GetComponent<PartyBehaviour>();

		if (!this.party.followState || this.party.followState.target != target) {
			this.party.Follow(target);
		}
	}

	void OnDestroy() {
		if (this.siegeState) {
			this.DetachSiegeState();
		}
		if (this.party.followState && this.party.followState.target == this.target) {
			this.party.Stop();
		}
	}

	void Update() {
		if (!this.party.isUnderControl)  return;

		if (!this.party.followState || this.party.followState.target != this.target) {
			UTG.NetworkUtility.RPC(this, RPCMode.All, this.DestroyRP);
			return;
		}

		if (!this.party.isAlive)  return;

		if (!this.siegeState) {
			// 攻撃開始
			if (this.party.isControllable && !this.party.dontMove && this.party.followState.isInRange) {
				UTG.NetworkUtility.RPC<int>(this, RPCMode.All, this.AttachSiegeState, this.target.actorID);
			}

		} else if (this.siegeState.isDone) {
			// 攻撃終了
			if (this.party.isControllable && !this.party.dontMove && this.party.followState.isInRange) {
				UTG.NetworkUtility.RPC<int>(this, RPCMode.All, this.AttachSiegeState, this.target.actorID);
			} else {
				UTG.NetworkUtility.RPC(this, RPCMode.All, this.DetachSiegeState);
			}
		}
	}

	[RPC] void DestroyRP() {
		Destroy(this);
	}

	/// <summary>
	/// The target is resolved by actorID on each peer, and any existing BattleCharSiege is exited
	/// before the new one is added.
	/// </summary>
	[RPC] void AttachSiegeState(int actorID) {
		var target = BattleManager.instance.GetBattleActorByID(actorID) as OutpostBehaviour;

		this.party.leaderCharRoot.transform.LookAt(target.position);

		foreach (var siege in this.party.leaderCharRoot.GetComponents<BattleCharSiege>()) {
			siege.ExitState();
		}

		this.siegeState = this.party.leaderCharRoot.AddComponent<BattleCharSiege>();
		this.siegeState.Initialize(target);
	}

	[RPC] void DetachSiegeState() {
		foreach (var siege in this.party.leaderCharRoot.GetComponents<BattleCharSiege>()) {
			siege.ExitState();
		}
		this.siegeState = null;
	}
}
