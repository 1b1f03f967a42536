/*
 * Runs the challenge-mode setup screen, where UI callbacks write the AI level, controller type,
 * team names and party slots into the shared battleData and then change scene. Awake resets the AI
 * level and marks every enemy slot -1 when the screen opens from the title scene. Start draws the
 * party, showing -1 slots as unknown. Decide fills the enemy party through RandomizeEnemyParty
 * when any enemy slot is still -1, spending a cost budget scaled by difficulty across six picks.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using UTG;

public class ChallengeMenu : MonoBehaviour {

	public BattleData battleData;
	public StageDB stageDB;
	public Texture2D randomIcon;
	public UISlider aiLevelSlider;
	public PartyMemberDisplay[] display;

	/// <summary>
	/// RandomizeEnemyParty reads slot[i] for i from 6 down to 1, so slot[0] is never used here.
	/// </summary>
	private static readonly int[] slot = {0, 8, 6, 10, 9, 11, 7};
	private static readonly CharID ZakoID = new CharID(CharType.Zako, 0);

//
// callback
//

	public void ChangeAILevel(float value) {
		// Maps the 0..1 slider to levels 1..10: 0.5 gives 1 + floor(4.5) = 5, and 1.0 gives 10.
		var level = 1 + Mathf.FloorToInt(value * 9f);
		if(battleData.AIDifficulty == level) { return; }
		battleData.AIDifficulty = level;
		// The select sound plays only when no fade is shown or running, so a value change during
		// the scene's fade-in stays silent.
		if(!FadeManager.isFaded && !FadeManager.isFading) { SoundManager.SelectSE(); }
	}

	public void BuildParty1() {
		SoundManager.DecideSE();
		battleData.controllerType = BattleData.ControllerType.Player1;
		StageDB.GotoScene("Party");
	}

	public void BuildParty2() {
		SoundManager.DecideSE();
		battleData.controllerType = BattleData.ControllerType.Player2;
		StageDB.GotoScene("Party");
	}

	public void BuildRandomParty() {
		SoundManager.DecideSE();
		for(var i = 0; i < BattleData.TeamMemberSize; i++) {
			// Enemy slots follow the player's; -1 marks a slot as random, drawn with the ??? icon.
			battleData.member[BattleData.TeamMemberSize + i] = -1;
		}
		UpdateCharList();
	}

	public void Decide() {
		SoundManager.DecideSE();
		battleData.controllerType = BattleData.ControllerType.Player1;
		battleData.teamName[0] = SaveData.teamName;
		battleData.teamName[1] = "チャレンジモード";
		if(battleData.sceneName == StageData.Random.sceneName) {
			battleData.sceneName = stageDB.GetRandomStageData().sceneName;
		}
		// Randomizing happens only when some enemy slot still holds -1.
		if(battleData.member.Skip(BattleData.TeamMemberSize).Contains(-1)) {
			RandomizeEnemyParty();
		}
		StageDB.GotoScene("Matching");
	}

	public void Back() {
		SoundManager.CancelSE();
		StageDB.GotoScene("Title");
	}

//
//  signal messages
//

	void Awake() {
		battleData.gameMode = BattleData.GameMode.SingleChallenge;
		if(StageDB.previousSceneName == "Title") {
			battleData.AIDifficulty = 5;
			for(var i = 0; i < BattleData.TeamMemberSize; i++) {
				battleData.member[BattleData.TeamMemberSize + i] = -1;
			}
		}
		// Inverse of ChangeAILevel: level 5 gives 4/9 ≈ 0.444, and 1 + floor(0.444 × 9) = 5 maps
		// back to the same level.
		aiLevelSlider.value = Mathf.Clamp01((battleData.AIDifficulty - 1) / 9.0f);
	}

	void Start() {
		SoundManager.StartDefaultBGM();
		UpdateCharList();
		FadeManager.Fade(Color.clear);
	}

	private void UpdateCharList() {
		for(var i = 0; i < BattleData.MemberSize; i++) {
			var charIndex = battleData.member[i];
			if(battleData.charDB.isValid(charIndex)) {
				display[i].Setup(battleData.charDB[charIndex]);
			} else {
				display[i].Setup(randomIcon, "　          ？？？", "？？？");
			}
		}
	}

//
// utility
//

	private void RandomizeEnemyParty() {
		var team = new List<CharStatus>(6);
		// Difficulty sets the total budget: level 5 gives 45 + 75 = 120.
		var costCap = 45 + battleData.AIDifficulty * 15;
		for(int i = 6; i > 0; i--) {
			// Each pick gets an equal share of what is left, by integer division: 120 / 6 = 20 for
			// the first pick, then the remaining budget is split over five picks.
			var limit = costCap / i;
			Utils.Log("Select : cost cap " + limit);
			var cs = GetRandomCharStatus(limit, team);
			battleData.member[slot[i]] = battleData.charDB.GetCharIndex(cs.charID);
			costCap -= cs.cost;
			team.Add(cs);
		}
	}

	/// <summary>
	/// Treats two statuses as equal when their character types match, so one type cannot appear
	/// twice in a team.
	/// </summary>
	class CharTypeEqualityComparer : IEqualityComparer<CharStatus> {
		public bool Equals(CharStatus a, CharStatus b) {
			return a.charID.type == b.charID.type;
		}
		public int GetHashCode(CharStatus a) {
			return a.charID.type.GetHashCode();
		}
	}
	
	private CharStatus GetRandomCharStatus(int costCap, List<CharStatus> except) {
		// Except also returns only distinct items under the comparer, so only the first playable
		// entry of each type is a candidate. The cost window runs from min(30, cap − 10) to cap: a
		// cap of 20 allows costs 10–20, and a cap of 50 allows 30–50.
		var candidate = battleData.charDB.allPlayableChar
			.Except(except, new CharTypeEqualityComparer())
			.Where(s => s.cost <= costCap && s.cost >= Mathf.Min(30, costCap - 10))
			.ToArray();
		if(candidate.Length > 0) {
			return candidate[UnityEngine.Random.Range(0, candidate.Length)];
		} else {
			// When nothing fits, the fallback bypasses the type exclusion, so this character may
			// fill several slots.
			return battleData.charDB.GetCharStatus(ZakoID); // zako
		}
	}
}
