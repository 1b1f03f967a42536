/*
 * Casts one speca for a party after an optional delay. It first switches to the caster, then
 * retries every 0.5 to 1.5 seconds until the party is alive, not freezing and speca-ready, the AI
 * has enough power, and CatchSpecaTarget approves a target set. It then spends the cost and fires
 * with the chosen targets, direction and distance. When a target is set, it gives up if that
 * target dies or 10 seconds of battle time pass.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AIStateSpeca : AIState {
	public float delay;
	public int casterIndex;
	public SpecaBehaviour speca;
	public BattleActor target;
	public bool isEventSpeca;

	/// <summary>
	/// Shared by CatchSpecaTarget, IsEffective and IsMemberToSmall; CatchSpecaTarget overwrites
	/// these, and the cast uses their last values.
	/// </summary>
	BattleActor[] targets = new BattleActor[]{};
	Quaternion direction;
	float distance;

	bool CatchSpecaTarget()
	{
		direction = speca.GetCurrentDir(party.teamID, party.rotation, party.forward, 1f);
		distance = speca.GetCurrentRange(5f);

		// Opponents by default; ally filters switch this to the party's own team before falling
		// into the shared search.
		var targetTeamID = 1 - party.teamID;

		switch (speca.filter) {
		case SpecaBehaviour.FilterType.None:
			if(speca.effectType == SpecaBehaviour.EffectType.Summon){
				return true;
			}
			break;
		case SpecaBehaviour.FilterType.Self:
			// Self buffs are skipped below 300 HP, and self heals above 60% of max HP, e.g. above
			// 600 of 1000.
			if(speca.effectType == SpecaBehaviour.EffectType.Buff){
				if(party.currentHP < 300){
					return false;
				}
				targets = new PartyBehaviour[]{party};
				return true;
			}else if(speca.effectType == SpecaBehaviour.EffectType.Heal){
				if(party.currentHP > party.maxHP * 0.6f){
					return false;
				}
				targets = new PartyBehaviour[]{party};
				return true;
			}else if(speca.effectType == SpecaBehaviour.EffectType.Music){
				targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
				return IsEffective();
			}
			break;
		case SpecaBehaviour.FilterType.AllyOutpost:

			targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
			return IsEffective();

		case SpecaBehaviour.FilterType.AllyParty:
		case SpecaBehaviour.FilterType.AllyInBase:
		case SpecaBehaviour.FilterType.AllyPartyAndSummon:
		case SpecaBehaviour.FilterType.AllyPartyAndOutpost:
		case SpecaBehaviour.FilterType.DeadAlly:
			targetTeamID = party.teamID;
			goto case SpecaBehaviour.FilterType.All;

		case SpecaBehaviour.FilterType.All:
		case SpecaBehaviour.FilterType.EnemyParty:
		case SpecaBehaviour.FilterType.EnemyInBase:
		case SpecaBehaviour.FilterType.EnemyPartyAndSummon:
		case SpecaBehaviour.FilterType.EnemyPartyAndOutpost:
		case SpecaBehaviour.FilterType.DeadEnemy:

			targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
			// If nothing effective is found with the default aim, it re-aims at the party
			// FindNearest returns for targetTeamID and filters again. It gives up if no such party
			// exists or that party is closer than 0.01 units.
			if(targets.Length > 0 && IsEffective()){
				return true;
			}else{
				var nearest = FindNearest(targetTeamID);
				if(nearest.party != null){
					var dist = nearest.party.position - party.position;
					var magnitude = dist.magnitude;
					if(magnitude < 0.01f){
						return false;
					}
					direction = speca.GetCurrentDir(party.teamID, party.rotation, dist, magnitude);
					distance = speca.GetCurrentRange(magnitude);

					targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
					if(targets.Length > 0){
						return IsEffective();
					}
				}
				return false;
			}
		default:
			Debug.LogWarning("Unknown speca filter: " + speca.filter + " " + speca.specaName);
			return false;
		}
		// Reached for filter None or Self with an effect type not handled above.
		Debug.LogWarning("Unknown spellcatd: " + speca.specaName);
		return false;
	}

	bool IsEffective()
	{
		switch (speca.effectType) {
		case SpecaBehaviour.EffectType.Buff:
			if(speca.filter == SpecaBehaviour.FilterType.AllyOutpost){
				foreach(var target in targets){
					// An ally outpost buff is worth casting only while some target lists a sieging
					// party of another team among its other parties.
					if(target.otherParties.Any(o => o.party.teamID != party.teamID && o.party.isSieging)){
						return true;
					}
				}
				return false;
			}
			goto case SpecaBehaviour.EffectType.Debuff;
		case SpecaBehaviour.EffectType.Debuff:
			if(IsMemberToSmall()){
				return false;
			}
			var lowHPTargets = 0;
			foreach(var target in targets){
				if(target.currentHP < 200){
					lowHPTargets++;
				}
			}
			// Held back when more than half the targets are under 200 HP, e.g. 2 of 3, since 3 / 2
			// is 1.
			if(lowHPTargets > targets.Length / 2){
				return false;
			}
			return true;
		case SpecaBehaviour.EffectType.Damage:
			if(IsMemberToSmall()){
				return false;
			}
			return true;
		case SpecaBehaviour.EffectType.Heal:
			if(IsMemberToSmall()){
				return false;
			}

			var healthyTargets = 0;
			foreach(var target in targets){
				if(target.hpRatio > 0.8f){
					healthyTargets++;
				}
			}
			// Heals are held back while more than half the targets are above 80% HP.
			if(healthyTargets > targets.Length / 2){
				return false;
			}
			return true;
		case SpecaBehaviour.EffectType.Dispel:
			var buffCount = 0;
			foreach(var target in targets){
				buffCount += target.GetComponents<BuffBase>().Count();
			}
			// Needs at least as many buff components, summed over targets, as there are targets.
			if(buffCount < targets.Length){
				return false;
			}
			return true;
		case SpecaBehaviour.EffectType.Purify:
			var debuffCount = 0;
			foreach(var target in targets){
				debuffCount += target.GetComponents<DebuffBase>().Count();
			}
			if(debuffCount < targets.Length){
				return false;
			}
			return true;
		case SpecaBehaviour.EffectType.Summon:
			return true;
		case SpecaBehaviour.EffectType.Revive:
			var deadWithShortReviveLimit = 0;
			foreach(PartyBehaviour target in targets.Cast<PartyBehaviour>()){
				if(target.repopTimeRemain <= 3){
					deadWithShortReviveLimit++;
				}
			}
			// Revive needs at least two targets, and at least one of them with repopTimeRemain
			// above 3.
			if(targets.Length == 1 || deadWithShortReviveLimit >= targets.Length){
				return false;
			}
			return true;
		case SpecaBehaviour.EffectType.Music:
			var timer = MusicTimer.Find(party.teamID);
			// Music needs two targets while the team timer's level is below 2. At level 1 or more,
			// it also waits until the timer is at most a random integer from 2 to 4.
			if(timer.level < 2 && targets.Length < 2){
				return false;
			}
			if(timer.level > 0 && timer.timer > Random.Range(2, 5)){
				return false;
			}
			return true;
		default:
			Debug.LogWarning("Unknown scepa effect: " + speca.effectType + " " + speca.specaName);
			return false;
		}
	}

	bool IsMemberToSmall()
	{
		// This scenario and chapter pair never counts a target set as too small.
		if(EventManager.exists && EventManager.instance.scenarioID == 1 && EventManager.instance.chapterID == 2){
			return false;
		}
		if(speca.isRandomTarget){
			return false;
		}
		// Including the ordered target is enough. Otherwise larger areas need two targets, and
		// field-wide areas with filter All need four.
		if(target != null && targets.Contains(target)){
			return false;
		}
		switch (speca.area.form) {
		case SpecaBehaviour.SpecaArea.Form.None:
		case SpecaBehaviour.SpecaArea.Form.All:
		case SpecaBehaviour.SpecaArea.Form.Cross:
			return targets.Length < 2;
		case SpecaBehaviour.SpecaArea.Form.Square:
			// Only squares wider or taller than 7, circles over 8 with height_angle over 180, or
			// toruses more than 5 thick demand two targets; smaller shapes accept one.
			return (speca.area.width_radius > 7f || speca.area.height_angle > 7f) && targets.Length < 2;
		case SpecaBehaviour.SpecaArea.Form.Circle:
			return speca.area.width_radius > 8f && speca.area.height_angle > 180f && targets.Length < 2;
		case SpecaBehaviour.SpecaArea.Form.Torus:
			return speca.area.width_radius - speca.area.offset > 5f && targets.Length < 2;
		case SpecaBehaviour.SpecaArea.Form.AllySide:
		case SpecaBehaviour.SpecaArea.Form.EnemySide:
		case SpecaBehaviour.SpecaArea.Form.BattleField:
			return speca.filter == SpecaBehaviour.FilterType.All && targets.Length < 4 || targets.Length < 2;
		default:
			Debug.LogWarning("Unknown speca area: " + speca.area.form + " " + speca.specaName);
			return false;
		}
	}

	IEnumerator Start()
	{
		if(delay > 0){
			yield return StartCoroutine(BattleTime.WaitForSeconds(delay));
		}

		if(party.currentLeaderIndex != casterIndex){
			party.ChangeLeader();
		}
		// The 10-second limit and the death check apply only when a target is set; without one,
		// the loop keeps retrying.
		var endTime = BattleTime.time + 10;
		
		while(!party.isAlive || party.isFreezing 
		      || !party.isSpecaReady || aiman.specaPowerRemain < speca.cost 
		      || !CatchSpecaTarget()) {
			yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));

			if(target != null) {
				if(! target.isAlive || BattleTime.time > endTime){
					Destroy(this);
					yield break;
				}
			}
		}

		// Power is spent only after every condition has passed.
		aiman.specaPowerRemain -= speca.cost;

		if(party.currentLeaderIndex != casterIndex){
			party.ChangeLeader();
		}
		
		batman.FireSpellCard(party, casterIndex, 
		                     targets, 
		                     (direction * Vector3.forward), distance);

		Destroy (this);
	}
}
