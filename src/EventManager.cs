/*
 * Keeps one persistent EventManager alive across scene loads to run a chapter's story events
 * around a battle. LoadEvent fills battleData with ally and enemy members, onmyo setup, AI
 * difficulty and team names, starts asynchronous loads for extra event characters, and collects
 * the chapter's battle triggers. BeginBattle then hooks damage and death callbacks on parties and
 * outposts, which match those triggers and queue EventSequence coroutines on BattleManager. The
 * Get…Sequence methods build sequences for prematch, opening, win, lose, timed and spellcard
 * moments. LoadEvent must run before BeginBattle and the getters, because battleTriggers and
 * allyStatus are set there, and UnloadEvent clears all of it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class EventManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so a later Awake replaces any earlier instance.
	/// </summary>
	public static EventManager instance { get; private set; }

	public static bool exists { get { return instance != null; } }

	public BattleData battleData;
	public EventDB eventDB;
	public OnmyoDB onmyoDB;
	public EventCutIn eventCutIn;

	public AudioClip goodSE;
	public AudioClip badSE;
	public AudioClip unlockSE;

	public int scenarioID = 1;
	public int chapterID;

	BattleChar[] eventMember_;
	public IEnumerable<BattleChar> eventMember { get { return eventMember_; } }

	CharStatus[] allyStatus;
	EventTrigger[] battleTriggers;
	PartyBehaviour[] allies;
	PartyBehaviour[] enemies;
	OutpostBehaviour[] outposts;

	void Awake() {
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Requires a live instance, since instance.gameObject is read directly; the destroy then runs
	/// OnDestroy, which clears instance.
	/// </summary>
	public static void Shutdown() {
		Destroy(instance.gameObject);
	}

	/// <summary>
	/// A null party gives None. In scenario 1 before chapter 3 every party maps to EnemyParty1;
	/// otherwise the value is 1 + partyID, so partyID 0 gives underlying value 1.
	/// </summary>
	EventTrigger.Target PartyToTriggerTarget(PartyBehaviour party) {
		if(party == null) {
			return EventTrigger.Target.None;
		}
		if(scenarioID == 1 && chapterID < 3) {
			return EventTrigger.Target.EnemyParty1;
		}
		return (EventTrigger.Target)(1 + party.partyID);
	}

	/// <summary>
	/// Outposts start at underlying value 4, so partyID 2 gives 6; the outpost must not be null.
	/// </summary>
	EventTrigger.Target OutpostToTriggerTarget(OutpostBehaviour outpost) {
		return (EventTrigger.Target)(4 + outpost.partyID);
	}

	public void Begin() {
		if(SaveData.IsPartyBuildUnlocked()) {
			// Go to Party Build scene.
			StageDB.GotoScene("Party");
		} else {
			// Go to PreMatch scene.
			StageDB.GotoScene("PreMatch");
		}
	}

	/// <summary>
	/// True only when battleData is loaded and every event member slot has been filled by its
	/// asynchronous load callback; before LoadEvent only battleData is checked.
	/// </summary>
	public bool isLoaded {
		get {
			if(!battleData.isLoaded){
				return false;
			}
			if(eventMember_ != null) {
				if(eventMember_.Any(o => o == null)) {
					return false;
				}
			}
			return true;
		}
	}

	public void LoadEvent() {
		// Refuses to load twice; UnloadEvent must run before another load.
		if(battleData.isLoaded || eventMember_ != null) {
			UnityEngine.Debug.LogError("EventManager has been already loaded!");
			return;
		}

		ChapterData chapter = eventDB.GetChapterData(scenarioID, chapterID);

		// While party building is locked, the first two members of the saved party are overwritten
		// and saved back before members are read below.
		if(!SaveData.IsPartyBuildUnlocked()) {
			// Force setting Originals.
			DeckData lastselected = SaveData.lastSelectedParty;
			
			if(scenarioID == 1 && chapterID == 3) {
				lastselected.member[0].Apply(new CharID(CharType.Cirno, 0));
				lastselected.member[1].Apply(new CharID(CharType.Daiyousei, 0));
			} else {
				lastselected.member[0].Apply(new CharID());
				lastselected.member[1].Apply(new CharID());
			}

			SaveData.lastSelectedParty = lastselected;
		}

		// Ally.
		for(int i = 0; i < BattleData.TeamMemberSize; ++i) {
			// Slots 0..TeamMemberSize-1 hold allies; the enemy loop below fills the next
			// TeamMemberSize slots.
			battleData.member[i] = battleData.charDB.GetCharIndex(SaveData.lastSelectedParty.member[i]);
		}

		// Enemy.
		for(int i = 0; i < BattleData.TeamMemberSize; ++i) {
			battleData.member[BattleData.TeamMemberSize + i] = battleData.charDB.GetCharIndex(chapter.enemy.member[i]);
		}

		// Onmyo.
		if(scenarioID < 4) {
			// Disabled
			battleData.onmyoDama[1].Apply(new OnmyoDama(-1, -1));
		} else {
			// 1st style.
			battleData.onmyoDama[1].Apply(new OnmyoDama(5, 0));
		}

		// AI.power.
		if(scenarioID == 3) {
			// Scenario 3 chapter 2 gives 3 + 4 = 7; scenario 5 chapter 2 gives 5; any other
			// scenario, e.g. scenario 2 chapter 3, gives floor(2 + 1.2) = 3.
			battleData.AIDifficulty = 3 + chapterID * 2;
		} else if(scenarioID == 5) {
			battleData.AIDifficulty = 3 + chapterID;
		} else {
			battleData.AIDifficulty = Mathf.FloorToInt(scenarioID + chapterID * .4f);
		}

		battleData.LoadChar (this);

		battleData.sceneName = chapter.sceneName;

		battleData.teamName[0] = SaveData.teamName;
		battleData.teamName[1] = chapter.enemy.name;

		// Members with no status are skipped, so allyStatus can be shorter than TeamMemberSize.
		var allyStatusList = new List<CharStatus>();
		for(int i = 0; i < BattleData.TeamMemberSize; ++i) {
			var status = battleData.GetCharStatus(i);
			if(status == null) {
				continue;
			}

			allyStatusList.Add(status);
		}
		allyStatus = allyStatusList.ToArray();

		// Except drops characters already among the battle members and yields each remaining index
		// once.
		var eventCharIDs = chapter.eventChar.Select(id => battleData.charDB.GetCharIndex(id)).Except(battleData.member).ToArray();
		eventMember_ = new BattleChar[eventCharIDs.Length];
		for(int i = 0; i < eventCharIDs.Length; ++i) {
			// A per-iteration copy, so each load callback writes to its own slot.
			int memberIndex = i;
			var status = battleData.charDB[eventCharIDs[memberIndex]];
			StartCoroutine(AssetBundleLoader.Load(status.assetName, (GameObject o) => {
				eventMember_[memberIndex] = o.GetComponent<BattleChar>();
				eventMember_[memberIndex].SetCharStatus(status);
			}));
		}

		EventData.ClearFlags();
		// scenarioID and chapterID are 1-based here and passed 0-based; triggers are sorted by
		// descending index.
		battleTriggers = EventData.AggregateForBattle(scenarioID - 1, chapterID - 1, allyStatus).OrderByDescending(t => t.id.index).ToArray();

		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("Selected Triggers...");
			foreach(var t in battleTriggers) {
				sb.AppendLine(string.Format("{0}-{1}:{2}",t.id.scenario + 1, t.id.chapter + 1, t.id.index + 1));
			}
			UTG.Utils.Log(sb.ToString());
		}


	}

	public void BeginBattle(IEnumerable<PartyBehaviour> ally, IEnumerable<PartyBehaviour> enemy, IEnumerable<OutpostBehaviour> enemyOutposts) {
		// No power spot in scenario 1 chapters 1 to 4.
		if(scenarioID != 1 || chapterID > 4) {
			BattleManager.instance.CreatePowerSpot();
		}

		// Ally.
		allies = ally.ToArray();
		foreach(var a in allies) {
			var party = a;
			// on dead.
			party.onDead += (BattleActor attacker) => {
				// Friendly kills are ignored. For an ally death the dead party is the trigger
				// party and the attacker is the target, None when it is not a party, so the
				// defeated check runs.
				if(attacker != null && attacker.teamID == party.teamID)return;

				var triggerParty = party;
				var targetParty = PartyToTriggerTarget(attacker as PartyBehaviour);
				QueueEventIfMatch(BattleTime.time, triggerParty, targetParty, true, false);
			};
		}

		// Enemy.
		enemies = enemy.ToArray();
		foreach(var a in enemies) {
			var party = a;

			// on damaged.
			party.onDamage += (BattleActor attacker, int damage, int actualDamage, bool isCritical) => {
				if(attacker != null && attacker.teamID == party.teamID)return;

				var attackerParty = attacker as PartyBehaviour;
				if(attackerParty == null) return;

				var targetParty =  PartyToTriggerTarget(party);
				QueueEventIfMatch(BattleTime.time, attackerParty, targetParty, false, true);
			};

			// on dead.
			party.onDead += (BattleActor attacker) => {
				if(attacker != null && attacker.teamID == party.teamID)return;

				var attackerParty = attacker as PartyBehaviour;
				if(attackerParty == null) return;
				var targetParty =  PartyToTriggerTarget(party);
				QueueEventIfMatch(BattleTime.time, attackerParty, targetParty, true, true);
			};
		}

		outposts = enemyOutposts.ToArray();
		foreach(var a in outposts) {
			var outpost = a;
			// Buff immortality.
			if(scenarioID == 1) {
				if(chapterID < 3) {
					outpost.AddBuff<BuffAbsorb>(null, -300);
				} else if(chapterID == 3) {
					outpost.AddBuff<BuffAbsorb>(null, -150);
				}
			}

			// on damaged.
			outpost.onDamage += (BattleActor attacker, int damage, int actualDamage, bool isCritical) => {
				if(attacker != null && attacker.teamID == outpost.teamID)return;

				var attackerParty = attacker as PartyBehaviour;
				if(attackerParty == null) return;
				var targetOutpost = OutpostToTriggerTarget(outpost);
				QueueEventIfMatch(BattleTime.time, attackerParty, targetOutpost, false, true);
			};

			// on dead.
			outpost.onDead += (BattleActor attacker) => {
				if(attacker != null && attacker.teamID == outpost.teamID)return;

				var attackerParty = attacker as PartyBehaviour;
				if(attackerParty == null) return;
				var targetOutpost = OutpostToTriggerTarget(outpost);
				QueueEventIfMatch(BattleTime.time, attackerParty, targetOutpost, true, true);
			};
		}
	}

	/// <summary>
	/// Each trigger is tested against both the leader's and the fellow's status. The attack pass
	/// always runs; when isDead is set, a second pass tests defeat or defeated, so one trigger can
	/// be added once per pass.
	/// </summary>
	void QueueEventIfMatch(float time, PartyBehaviour triggerParty, EventTrigger.Target targetParty, bool isDead, bool defeat) {
		var eventTriggers = new List<EventTrigger>();
		foreach(var trigger in battleTriggers) {
			if(trigger.IsHitAttack(time, triggerParty.leaderChar.status, targetParty) || trigger.IsHitAttack(time, triggerParty.fellowChar.status, targetParty)) {
				eventTriggers.Add(trigger);
			}
		}
		if(isDead) {
			if(defeat) {
				foreach(var trigger in battleTriggers) {
					if(trigger.IsHitDefeat(time, triggerParty.leaderChar.status, targetParty) || trigger.IsHitDefeat(time, triggerParty.fellowChar.status, targetParty)) {
						eventTriggers.Add(trigger);
					}
				}
			} else {
				foreach(var trigger in battleTriggers) {
					if(trigger.IsHitDefeated(time, triggerParty.leaderChar.status, targetParty) || trigger.IsHitDefeated(time, triggerParty.fellowChar.status, targetParty)) {
						eventTriggers.Add(trigger);
					}
				}
			}
		}
		if(eventTriggers.Count > 0) {
			// All matches for one callback are played as a single sequence.
			BattleManager.instance.QueueEvent(new EventSequence(eventTriggers.ToArray()));
		}
	}

	public void UnloadEvent() {
		// Mirrors LoadEvent's guard: both battleData and event members must still be loaded.
		if(!battleData.isLoaded || eventMember_ == null) {
			UnityEngine.Debug.LogError("EventChar has been already unloaded.");
			return;
		}

		allies = null;
		enemies = null;
		outposts = null;
		battleData.UnloadChar ();
		battleTriggers = null;

		for (int i = 0; i < eventMember_.Length; ++i) {
			// Unity's null check skips slots whose load never completed or whose object was
			// destroyed.
			if(eventMember_[i]) DestroyImmediate(eventMember_[i].gameObject);
			eventMember_ [i] = null;
		}
		eventMember_ = null;
		AssetBundleLoader.UnloadAll ();
	}

	/// <summary>
	/// Returns timingMin of the first PreSpellcardEnemy trigger aimed at this party, in descending
	/// index order, or -1 when none matches.
	/// </summary>
	public float GetEnemySpecaEventTime(PartyBehaviour party) {
		var spellcardTriggers = battleTriggers.Where(trigger => trigger.conditions.Contains(EventTrigger.Condition.PreSpellcardEnemy));
		foreach(var trigger in spellcardTriggers) {
			if(trigger.target == PartyToTriggerTarget(party))
				return trigger.timingMin;
		}
		return -1f;
	}

	/// <summary>
	/// Plays a set of triggers in order as cut-in plots; BattleManager polls isDone after running
	/// Action.
	/// </summary>
	public class EventSequence : BattleManager.IEventSequence {

		public bool isDone { get; private set; }

		EventTrigger[] triggters;

		public EventSequence(EventTrigger[] triggers) {
			this.triggters = triggers;
		}

		/// <summary>
		/// Leaves the camera alone for untargeted triggers and for defeat, defeated and
		/// pre-spellcard triggers.
		/// </summary>
		void SetCameraPos(EventTrigger trigger) {
			if(trigger.target == EventTrigger.Target.None) return;
			if(trigger.conditions.Any(c =>
				c == EventTrigger.Condition.Defeat ||
				c == EventTrigger.Condition.Defeated ||
				c == EventTrigger.Condition.PreSpellcardEnemy)) {
				return;
			}

			var manager = BattleManager.instance;
			var camera = manager.battleCamera;
			camera.Birdview(false);
			camera.SetDistance(20);

			switch(trigger.target) {
			case EventTrigger.Target.EnemyParty1:
				// Matches PartyToTriggerTarget, which maps every party to EnemyParty1 in scenario
				// 1 before chapter 3, so here it points at parties[1, 1].
				if(EventManager.instance.scenarioID == 1 && EventManager.instance.chapterID < 3) {
					camera.SetPos(manager.parties[1, 1].position);
				} else {
					camera.SetPos(manager.parties[1, 0].position);
				}
				break;
			case EventTrigger.Target.EnemyParty2:
				camera.SetPos(manager.parties[1, 1].position);
				break;
			case EventTrigger.Target.EnemyParty3:
				camera.SetPos(manager.parties[1, 2].position);
				break;
			case EventTrigger.Target.EnemyOutpost1:
				camera.SetPos(manager.outposts[1, 0].position);
				break;
			case EventTrigger.Target.EnemyHomebase:
				camera.SetPos(manager.outposts[1, 1].position);
				break;
			case EventTrigger.Target.EnemyOutpost2:
				camera.SetPos(manager.outposts[1, 2].position);
				break;
			}
		}

		/// <summary>
		/// No fading in the PreMatch scene or after game over.
		/// </summary>
		bool needFadeInOut { get {
				return Application.loadedLevelName != "PreMatch" && (!BattleManager.exists || !BattleManager.instance.isGameOver);
			}
		}
		/// <summary>
		/// Without BattleManager the cut-in is attached to the scene's UIRoot; with none, the
		/// sequence ends at once as done.
		/// </summary>
		public IEnumerator Action() {
			var eveman = EventManager.instance;

			EventCutIn cutin;

			if(BattleManager.exists) {
				BattleManager.instance.hud.Show(false);
				cutin = NGUITools.AddChild(BattleManager.instance.hud.gameObject, eveman.eventCutIn.gameObject).GetComponent<EventCutIn>();
			} else {
				var uiroot = GameObject.FindObjectOfType<UIRoot>();
				if(uiroot == null) {
					UnityEngine.Debug.LogError("Could not found UIRoot in the scene.");
					isDone = true;
					yield break;
				}
				cutin = NGUITools.AddChild(uiroot.gameObject, eveman.eventCutIn.gameObject).GetComponent<EventCutIn>();
			}

			// Without fading, or at battle time 0, the tween starts from its beginning state.
			if(!needFadeInOut || BattleTime.time == 0f) {
				cutin.masterTween.ResetToBeginning();
			}

			// Waits for any screen fade to finish before the first plot.
			while (FadeManager.isFaded || FadeManager.isFading) {
				yield return null;
			}

			foreach(var trigger in triggters) {
				UTG.Utils.Log(string.Format("Start Event {0}-{1}:{2}", eveman.scenarioID, eveman.chapterID, trigger.id.index + 1));
				var plot = eveman.eventDB.GetPlotData(trigger);
				// Triggers without plot data are skipped and their flag stays closed.
				if(plot == null) continue;
				EventData.OpenFlag(trigger);

				if(BattleManager.exists) {
					BattleManager.instance.battleCamera.specaAreaRenderer.Clear();
					// Camera state is saved before SetCameraPos moves it and restored after the
					// plot.
					BattleManager.instance.battleCamera.BackupState();
					SetCameraPos(trigger);
				}

				if(needFadeInOut) {
					cutin.masterTween.PlayReverse();

					while(cutin.masterTween.enabled) {
						yield return null;
					}
				}

				yield return new WaitForSeconds(.5f);

				cutin.BeginPlot(plot, trigger);

				while(!cutin.isDone) {
					yield return null;
				}

				if(BattleManager.exists) {
					BattleManager.instance.battleCamera.RestoreState();
				}

				if(needFadeInOut) {
					cutin.masterTween.PlayForward();

					while(cutin.masterTween.enabled) {
						yield return null;
					}
				}
			}

			// The HUD returns only mid-battle; the cut-in object is destroyed only on the fading
			// path.
			if(needFadeInOut) {
				if(BattleManager.exists && BattleTime.time != 0f) {
					BattleManager.instance.hud.Show(true);
				}

				NGUITools.Destroy(cutin.gameObject);
			}

			isDone = true;
		}
	}

	/// <summary>
	/// Returns null when no prematch trigger matches the loaded allies.
	/// </summary>
	public EventSequence GetPreMatchSequence() {
		var trigger = EventData.FindForMatching(scenarioID - 1, chapterID - 1, allyStatus);
		if(trigger != null) {
			return new EventSequence(new EventTrigger[]{trigger});
		}
		return null;
	}

	/// <summary>
	/// Triggers that fire at time 0 open the battle; null when none do.
	/// </summary>
	public EventSequence GetOpenBattleSequence() {
		// 導入
		var autotrigger = battleTriggers.Where(t => t.IsHitAutoTrigger(0)).ToArray();
		if(autotrigger.Length > 0) {
			return new EventSequence(autotrigger);
		}
		return null;
	}

	public EventSequence GetWinBattleSequence() {
		// エンディング
		var wintrigger = EventData.AggregateForWin(scenarioID - 1, chapterID - 1, allyStatus);
		if(wintrigger.Length > 0) return new EventSequence(wintrigger);
		return null;
	}

	public EventSequence GetLoseBattleSequence() {
		var losetrigger = EventData.AggregateForLose(scenarioID - 1, chapterID - 1, allyStatus);
		if(losetrigger.Length > 0) return new EventSequence(losetrigger);
		return null;
	}

	/// <summary>
	/// Needs BeginBattle first. Only living parties and outposts count; the local allyStatus holds
	/// both characters of each living ally party and shadows the field.
	/// </summary>
	public EventSequence GetAutoTrigger(float time) {

		var allyStatus = new List<CharStatus>(6);
		foreach(var party in allies.Where(a => a.isAlive)) {
			allyStatus.Add(party.leaderChar.status);
			allyStatus.Add(party.fellowChar.status);
		}

		var enemies = new List<EventTrigger.Target>(6);
		foreach(var party in this.enemies.Where(a => a.isAlive)) {
			enemies.Add(PartyToTriggerTarget(party));
		}
		foreach(var outpost in this.outposts.Where(a => a.isAlive)) {
			enemies.Add(OutpostToTriggerTarget(outpost));
		}


		var eventTriggers = new List<EventTrigger>();

		foreach(var trigger in battleTriggers) {
			if(trigger.IsHitAutoTrigger(time, allyStatus.ToArray(), enemies.ToArray())) {
				eventTriggers.Add(trigger);
			}
		}

		if(eventTriggers.Count > 0) {
			return new EventSequence(eventTriggers.ToArray());
		}
		return null;
	}

	public EventSequence GetCastSpellcardSequence(float time, PartyBehaviour caster) {
		// Only team 1 casters can raise these events.
		if(caster.teamID != 1)
			return null;

		var eventTriggers = new List<EventTrigger>();
		var enemyTarget = PartyToTriggerTarget(caster);
		foreach(var trigger in battleTriggers) {
			if(trigger.IsCastingSpellcardByEnemy(time, enemyTarget)) {
				eventTriggers.Add(trigger);
			}
		}
		if(eventTriggers.Count > 0) {
			return new EventSequence(eventTriggers.ToArray());
		}
		return null;
	}

	public EventSequence GetHitSpellcardSequence(float time, PartyBehaviour caster, BattleActor[] targets) {
		// Only team 0 casters are checked, against the leader's status only; non-party targets are
		// dropped, and a trigger is added once per matching target.
		if(caster.teamID != 0)
			return null;
		
		var eventTriggers = new List<EventTrigger>();
		foreach(var trigger in battleTriggers) {
			var allyTargets = targets.Where(a => a is PartyBehaviour).Select(a => PartyToTriggerTarget(a as PartyBehaviour));
			foreach(var allyTarget in allyTargets) { 
				if(trigger.IsHitSpellcard(time, caster.leaderChar.status, allyTarget)) {
					eventTriggers.Add(trigger);
				}
			}
		}
		if(eventTriggers.Count > 0) {
			return new EventSequence(eventTriggers.ToArray());
		}
		return null;
	}
}
