/*
 * Defensive team strategy that re-evaluates every 2/difficulty seconds of battle time. It first
 * sends a defender to an outpost enemies converge on, then a killer after an enemy past the
 * offense line; a pass that assigns either skips the rest. Otherwise it resets idle allies to
 * healing or holding a power spot.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AIStrategyDiffense : AIStrategy {

	/// <summary>
	/// An enemy threatens an outpost if it is sieging it, is in its range, follows it at offense
	/// line above -3, or moves within 5 units of it at offense line above 2.
	/// </summary>
	bool IsMovingToSiege(PartyBehaviour party, OutpostBehaviour outpost)
	{
		if(party.isSieging && party.followState.target == outpost){
			return true;
		}
		if(outpost.IsInRange(party)){
			return true;
		}
		var offenseLine = AIManager.GetOffenseLine(party.teamID, party.position.x);
		if(party.followState && party.followState.target == outpost && offenseLine > -3){
			return true;
		}
		if(party.moveState){
			if((outpost.position - party.moveState.destination).sqrMagnitude < 25 && offenseLine > 2){
				return true;
			}
		}
		return false;
	}

	OutpostBehaviour FindDangerOutpost()
	{
		var livingParties = aiman.allies.Count(p => !p.isDead);
		foreach(var outpost in batman.AllOutposts(aiman.teamID).Where(o => o.isAlive)){
			// An outpost is reported once its threatening enemies outnumber the allies defending
			// it. If they outnumber all living allies, the search returns null. E.g. with two
			// living allies and one defender, the second threatening enemy makes it the danger
			// outpost.
			int overwhelmdCount = 0;
			foreach(var enemy in aiman.enemies.Where(p => p.isAlive)){
				if(IsMovingToSiege (enemy, outpost)){
					overwhelmdCount++;
					if(overwhelmdCount > livingParties){
						return null;
					}
					var opponents = aiman.allies.Count(p => tactics[p] is AITacticsDefense && ((AITacticsDefense)tactics[p]).target == outpost);
					if(overwhelmdCount > opponents){
						return outpost;
					}
				}
			}
		}
		return null;
	}

	IEnumerator Start () {

		while (true) {
			yield return null;
			// Difficulty shortens the interval, e.g. difficulty 2 re-evaluates every second.
			yield return StartCoroutine (BattleTime.WaitForSeconds(2f / (float)aiman.difficulty));

			var dangerOutpost = FindDangerOutpost();
			if(dangerOutpost != null){
				var defender = dangerOutpost.otherParties.FirstOrDefault(
					o => !o.party.isDead && o.party.teamID == aiman.teamID 
					&& !(tactics[o.party] is AITacticsDefense));
				if(defender.party != null){
					var defense = AITactics.Execute<AITacticsDefense>(aiman, defender.party);
					defense.target = dangerOutpost;
					tactics[defender.party] = defense;
					continue;
				}
			}

			// An enemy with offense line above 1 is pressing. Only allies with no tactics, or
			// holding a power spot, are pulled to chase it.
			var attacker = aiman.enemies.FirstOrDefault(p => AIManager.GetOffenseLine(p.teamID, p.position.x) > 1 && p.IsSelectable(aiman.teamID));
			if(attacker != null){
				var killer = attacker.otherParties.FirstOrDefault(
					o => !o.party.isDead && o.party.teamID == aiman.teamID 
					&& (!tactics[o.party] || tactics[o.party] is AITacticsKeepPowerSpot));
				if(killer.party != null){
					var current = tactics[killer.party];
					if(!(current is AITacticsKill) || ((AITacticsKill)current).target != attacker){
						var kill = AITactics.Execute<AITacticsKill>(aiman, killer.party);
						kill.target = attacker;
						tactics[killer.party] = kill;
						continue;
					}
				}
			}

			foreach (var party in aiman.allies.Where(p => !p.isDead)) {
				var current = tactics[party];
				if(current is AITacticsKill){
					// A chasing ally is recalled once its own offense line passes 1.
					if(AIManager.GetOffenseLine(party.teamID, party.position.x) > 1){
						Destroy (current);
					}
				}
				if(!current || current is AITacticsKeepPowerSpot){
					if(aiman.difficulty > 1 && aiman.IsDanger(party)){
						var heal = AITactics.Execute<AITacticsHeal>(aiman, party);
						tactics[party] = heal;
					}else if(!(current is AITacticsKeepPowerSpot)){
						var powerspot = AITactics.Execute<AITacticsKeepPowerSpot>(aiman, party);
						tactics[party] = powerspot;
					}
				}
			}
		}
	}	
}
