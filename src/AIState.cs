/*
 * Base for AI behaviours attached as components to a party's game object. Execute adds one and
 * fills its manager and party references, and Cancel or finishing removes it by destroying the
 * component.
 */
using UnityEngine;
using System.Linq;

public abstract class AIState : MonoBehaviour {
	protected AIState(){
	}

	protected AIManager aiman{ get; private set; }
	protected BattleManager batman{ get; private set; }
	protected PartyBehaviour party{ get; private set; }


	public static T Execute<T>(AIManager aiman, PartyBehaviour party) where T : AIState
	{
		var state = party.gameObject.AddComponent<T> ();
		state.aiman = aiman;
		state.batman = BattleManager.instance;
		state.party = party;
		return state;
	}

	public void Cancel()
	{
		Destroy (this);
	}

	/// <summary>
	/// Returns the first entry of otherParties whose party is on teamID and selectable by teamID,
	/// or the default entry when none match.
	/// </summary>
	public BattleActor.OtherParty FindNearest(int teamID)
	{
		return party.otherParties.FirstOrDefault(
			o => o.party.IsSelectable(teamID) && o.party.teamID == teamID);
	}

	private void OnGameOver()
	{
		Destroy (this);
	}
}
