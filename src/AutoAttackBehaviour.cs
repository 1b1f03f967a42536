/*
 * Fires automatic attacks for a party under control, keeping the chosen target when it is still in
 * range and otherwise taking the first valid one.
 */
using UnityEngine;
using System.Linq;

public class AutoAttackBehaviour : MonoBehaviour
{
	public PartyBehaviour target;
	public bool isActive;
	public bool isPanic;

	PartyBehaviour party;
	float attackTimer;

	public void Reset()
	{
		attackTimer = 0;
	}

	public void Ready()
	{
		attackTimer = party.status.fireInterval;
	}

	void OnGameOver()
	{
		Destroy(this);
	}
	
	void Awake()
	{		
		party = GetComponent<PartyBehaviour>();
		if (party.isUnderControl)
		{
			target = null;
			isActive = true;
			attackTimer = 0f;
		}
		else
			enabled = false;
	}
	
	void Update()
	{
		if (target && !target.IsSelectable(party.teamID))
			target = null;
		if (party.isFreezing)
			return;
		// The timer runs even while inactive, so the next attack can fire as soon as the party
		// becomes active again.
		attackTimer += BattleTime.deltaTime;
		if (!isActive || party.dontAttack || !party.isAttackable)
			return;
		if (attackTimer >= party.status.fireInterval)
		{
			// Squared range is compared with sqrDistance, so range 3 allows sqrDistance up to 9.
			float sqrAttackRange = Mathf.Pow(party.status.attackRange, 2f);
			var targets = from o in party.otherParties
						  where o.sqrDistance <= sqrAttackRange &&
						  (isPanic || o.party.teamID != party.teamID) &&
						  o.party.IsSelectable(party.teamID)
						  select o.party;
			var target = (from p in targets
						  where p == this.target
						  select p).FirstOrDefault();
			if (target == null && targets.Count() > 0)
				target = targets.First();
			if (target != null)
			{
				attackTimer = 0f;
				party.BeginAttack(target);
			}
		}
	}
}
