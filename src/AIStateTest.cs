/*
 * Debug control for a party. Keys 4, 5 and 6 select party 0, 1 or 2 and change its leader. Once a
 * party is selected, key 7 toggles auto attack, shift with Move sends it to the cursor, Backspace
 * fires the leader's speca leftward, and Backslash sends it into the nearest base.
 */
using UnityEngine;

public class AIStateTest : AIState {
	private bool selected;
	private bool dontattack = true;
	private ControllerBase controller;
	
	private void Start()
	{
		this.controller = FindObjectOfType<ControllerBase>();
		this.party.autoAttack.isActive = !dontattack;
		// Leaving a base reapplies the attack toggle to auto attack.
		party.onExitBase += delegate {
			party.autoAttack.isActive = !dontattack;
		};
	}
	
	private void Update()
	{
		// A party idle in its base is walked 2 units in front of its own outpost, or in front of
		// outpost 1 if that one is dead.
		if(party.isInBase && party.isControllable && !party.isDead && !party.isExiting){
			var outpost = BattleManager.instance.outposts[party.teamID, party.partyID];
			if(party.partyID != 1 && outpost.isDead){
				outpost = BattleManager.instance.outposts[party.teamID, 1];
			}

			party.MoveTo(outpost.position + outpost.forward * 2);
		}
		if(Input.GetKeyDown(KeyCode.Alpha4)){
			// Each press sets selected on every party running this state, so only the matching
			// party stays selected.
			selected = party.partyID == 0;
			if(selected){
				party.ChangeLeader();
			}
		}
		if(Input.GetKeyDown(KeyCode.Alpha5)){
			selected = party.partyID == 1;
			if(selected){
				party.ChangeLeader();
			}
		}
		if(Input.GetKeyDown(KeyCode.Alpha6)){
			selected = party.partyID == 2;
			if(selected){
				party.ChangeLeader();
			}
		}
		if(!selected){
			return;
		}

		if(Input.GetKeyDown(KeyCode.Alpha7)){
			dontattack = !dontattack;
			party.autoAttack.isActive = !dontattack;
		}
		
		
		if(Input.GetKey(KeyCode.LeftShift) && Input.GetButton("Move")){
			party.MoveTo(controller.cursorPosition);
		}
		if(Input.GetKeyDown(KeyCode.Backspace)){
			var speca = party.leaderChar.speca;
			if(speca){
				var direction = speca.GetCurrentDir(aiman.teamID, Quaternion.LookRotation(Vector3.left), Vector3.left, 0f);
				var distance = speca.GetCurrentRange(0);
				var targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
				batman.FireSpellCard(party, party.currentLeaderIndex, targets, direction * Vector3.forward, distance);
			}
		}
		if(Input.GetKeyDown(KeyCode.Backslash)){
			party.BeginEnterBase(batman.outposts[aiman.teamID, party.FindNearestOutpostID(party.position, aiman.teamID)]);
		}
	}
}
