/*
 * Aggressive team strategy that checks every frame. Each living ally with no tactics, or holding a
 * power spot, gets a new task. It heals if in danger on higher difficulties, otherwise chases a
 * selectable enemy among its other parties that is not in danger. Failing that, it sieges the
 * nearest living enemy outpost no siege tactics targets yet, or else holds a power spot.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AIStrategyOffense : AIStrategy {

	IEnumerator Start () {
		while (true) {
			yield return null;
			foreach (var party in aiman.allies.Where(p => !p.isDead)) {
				AITactics current = tactics[party];

				if(!current || current is AITacticsKeepPowerSpot){
					if(aiman.difficulty > 1 && aiman.IsDanger(party)){
						var heal = AITactics.Execute<AITacticsHeal>(aiman, party);
						tactics[party] = heal;
						continue;
					}

					var killTarget = party.otherParties.FirstOrDefault(o => o.party.teamID != party.teamID && o.party.IsSelectable(party.teamID) 
					                                     && !aiman.IsDanger(o.party));
					if(killTarget.party != null){
						// Sums, over allies already killing this target, their COST minus the
						// target's COST. A new killer joins only if that margin is at most zero,
						// e.g. one chaser of equal COST gives 0.
						var costMargin = tactics.Sum(p => (p.Value is AITacticsKill && ((AITacticsKill)p.Value).target == killTarget.party)
						                             ? p.Key.status.COST - killTarget.party.status.COST : 0);
						if(costMargin <= 0){
							var kill = AITactics.Execute<AITacticsKill>(aiman, party);
							kill.target = killTarget.party;
							tactics[party] = kill;
							continue;
						}
					}

					AITacticsSiege siege = null;
					var siegeOutposts = batman.AllOutposts(1 - party.teamID).Where(o => o.isAlive)
						.OrderBy(o => (o.position - party.position).sqrMagnitude);
					foreach(var outpost in siegeOutposts){
						if(!tactics.Values.Any(t => t is AITacticsSiege && ((AITacticsSiege)t).target == outpost)){
							siege = AITactics.Execute<AITacticsSiege>(aiman, party);
							siege.target = outpost;
							tactics[party] = siege;
							break;
						}
					}
					if(siege != null) continue;

					if(!(current is AITacticsKeepPowerSpot)){
						var powerspot = AITactics.Execute<AITacticsKeepPowerSpot>(aiman, party);
						tactics[party] = powerspot;
					}
				}
			}
		}
	}
}
