/*
 * Runs one team's computer-controlled play in a battle. Initialize must run before the Start
 * coroutine, which reads the battle manager and ally lists it sets. Start waits out any pause,
 * hooks death cleanup and scheduled event spell cards onto each party, then loops forever,
 * switching between offense and defense strategies. IsDanger judges a party's health against
 * thresholds that depend on its position. OrderSpellCard hands a spell card to a nearby ally
 * through AIStateSpeca, and it checks cost against the power value that Update refreshes every
 * frame.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AIManager : MonoBehaviour {
	public int teamID { get; private set; }
	public int difficulty { get; private set; }
	public PartyBehaviour[] allies { get; private set; }
	public PartyBehaviour[] enemies { get; private set; }
	public PowerSpotBehaviour powerSpot { get; private set; }

	public float specaPowerRemain = 0;

	BattleManager batman;
	BattleData battleData;

	AIStrategy currentStrategy;

	public const int DifficultyMax = 10;


	// helper method
	public static float GetOffenseLine(int teamID, float xPos) {
		// Mathf.Sign returns 1 for zero, so team 0 keeps x and team 1 negates it. For example,
		// team 1 at x = 8 gives -8.
		return xPos * Mathf.Sign(0 - teamID);
	}

	public bool IsDanger(PartyBehaviour party) {
		var nearParties = party.otherParties.Count(o =>
		                                      o.party.isAlive
		                                      && o.party.teamID != party.teamID
		                                      && o.sqrDistance < Mathf.Pow(o.party.status.attackRange * 0.8f, 2));
		// Nearby enemies raise the thresholds and lower difficulty reduces them, clamped to 0.5 to
		// 2. For example, two near enemies at difficulty 10 give 1.6, and none at difficulty 5
		// give 0.5.
		float factor = Mathf.Clamp(1 + nearParties * 0.3f - (DifficultyMax - difficulty) * 0.1f, 0.5f, 2.0f);
		var offense = GetOffenseLine(party.teamID, party.position.x);
		if (offense > 7)	// enemy base
		{
			if (party.maxHP > 1700)
				return party.currentHP < 700 * factor;
			else if (party.maxHP > 1300)
				return party.currentHP < 600 * factor;
			else
				return party.currentHP < 500 * factor;
		}
		else if (offense > -7)	// mid
		{
			// A draining party in mid-field uses a fixed 1000 HP threshold that the factor does
			// not scale.
			if (party.regeneration < 0)
				return party.currentHP < 1000;
			else if (party.maxHP > 1700)
				return party.currentHP < 600 * factor;
			else if (party.maxHP > 1300)
				return party.currentHP < 500 * factor;
			else
				return party.currentHP < 400 * factor;
		}
		else // team base
		{
			// A draining party near its own base always counts as in danger.
			if (party.regeneration < 0)
				return true;
			else if (party.maxHP > 1700)
				return party.currentHP < 400 * factor;
			else if (party.maxHP > 1300)
				return party.currentHP < 300 * factor;
			else
				return party.currentHP < 200 * factor;
		}
	}

	public bool OrderSpellCard(SpecaBehaviour.EffectType type, BattleActor target) {
		if(!target)	return false;
		JALDADOR.Utils.Log(string.Format("OrderSpellCard: {0} {1}", target.name, type.ToString()));
		// Only one spell card state is allowed across the whole team at a time.
		if(allies.Any(p => p.GetComponent<AIStateSpeca>()))	return false;
		// The upper bound is exclusive, so difficulty 1 skips on 5 of 10 rolls and difficulty 10
		// on 5 of 100. Difficulty 0 always skips.
		if (Random.Range(0, 10 * difficulty) < 5)			return false;
		// The first living ally within 10 units wins, and its leader is checked before its fellow.
		foreach (var party in allies.Where(p => p.isAlive && (p.position - target.position).sqrMagnitude < 10 * 10)) {
			if (party.leaderChar.speca.effectType == type && party.leaderChar.speca.cost < specaPowerRemain)	{
				var state = AIState.Execute<AIStateSpeca>(this, party);
				state.speca = party.leaderChar.speca;
				state.casterIndex = party.GetCharIndex(party.leaderChar);
				state.target = target;
				return true;
			}
			if (party.fellowChar.speca.effectType == type && party.fellowChar.speca.cost < specaPowerRemain) {
				var state = AIState.Execute<AIStateSpeca>(this, party);
				state.speca = party.fellowChar.speca;
				state.casterIndex = party.GetCharIndex(party.fellowChar);
				state.target = target;
				return true;
			}
		}
		return false;
	}


	void Awake() {
	}

	public void Initialize(int teamID) {
		this.teamID = teamID;
		batman = BattleManager.instance;
		battleData = batman.battleData;

		// The scenario mode keeps the configured difficulty unclamped.
		if (battleData.gameMode == BattleData.GameMode.SingleScenario)
			difficulty = battleData.AIDifficulty;
		else
			difficulty = Mathf.Clamp(battleData.AIDifficulty, 1, DifficultyMax);

		allies = batman.AllParties(teamID).ToArray();
		enemies = batman.AllParties(1 - teamID).ToArray();
		transform.SetParent(batman.transform, false);
	}

	IEnumerator Start() {
		// The power spot is made after the managers are initialized, so it is looked up here.
		powerSpot = FindObjectOfType<PowerSpotBehaviour>();
		while (BattleTime.isPaused)
			yield return null;

		foreach (var party in batman.AllParties(teamID)) {	// member register
			party.onDead += attacker => CleanupStates(party);
			if (EventManager.exists) {
				var time = EventManager.instance.GetEnemySpecaEventTime(party);
				if (time >= 0f) {
					var state = AIState.Execute<AIStateSpeca>(this, party);
					state.delay = Mathf.Max(0.5f, time);
					state.casterIndex = 0;
					state.speca = party.leaderChar.speca;
					state.isEventSpeca = true;
				}
			}
		}

		yield return new WaitForSeconds(0.5f);
		currentStrategy = AIStrategy.Execute<AIStrategyDiffense>(this);

		for(;;) {
			// Difficulty 10 waits 1 second and difficulty 1 waits 10. The outer Max keeps the wait
			// at least 1 second.
			yield return new WaitForSeconds(Mathf.Max(1, 1 + (DifficultyMax - difficulty)));	// decrease frequency

			// The HP gap is weighted by the fraction of time left, so it shrinks toward zero as
			// the battle ends.
			var advantage = (batman.GetTeamHP(teamID) - batman.GetTeamHP(1 - teamID)) * (batman.timeRemain / batman.time);
			var fineAlly = allies.Count(p => !p.isDead && !IsDanger(p));
			var fineEnemy = enemies.Count(p => (p.isInBase && p.isExiting) || (p.isAlive && !IsDanger(p)));
			var isPowerSpotOpen = powerSpot ? powerSpot.isOpen && powerSpot.balance * Mathf.Sign(0 - teamID) > 0.5f : false;

			// if (혹시 적이 불안할 경우 or 아군이 더 안정적일 경우 or 적이 빠출되는 경우) 공격 모드
			if (fineAlly > fineEnemy || (fineAlly >= fineEnemy && isPowerSpotOpen) || advantage > -difficulty) {
				if (!(currentStrategy is AIStrategyOffense))
					currentStrategy = AIStrategy.Execute<AIStrategyOffense>(this);
			}
			else {
				if (!(currentStrategy is AIStrategyDiffense))
					currentStrategy = AIStrategy.Execute<AIStrategyDiffense>(this);
			}
		}
	}

	void CleanupStates(PartyBehaviour party) {
		// Event-scheduled spell card states survive the party's death, and every other AI state is
		// removed.
		foreach (var state in party.GetComponents<AIState>().Where(s => !(s is AIStateSpeca) || !(s as AIStateSpeca).isEventSpeca))
			Destroy(state);
	}

	void OnGameOver() {
		Destroy(this);
	}

	void Update () {
		specaPowerRemain = batman.GetSpecaPower(teamID);
	}
}
