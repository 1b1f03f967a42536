/*
 * Describes one scripted battle event and decides when it fires. The constructor takes as the
 * prime condition the first entry of specialConditions present in conditions, and takes the
 * Event01–Event10 entries as preconditions. Each check accepts only a trigger that is unused,
 * whose prime condition matches the kind of battle moment being tested, that falls inside the time
 * window, and whose precondition flags EventData reports as just opened. Used marks a trigger that
 * has fired so every check rejects it until Reset.
 */
using UnityEngine;
using System;
using System.Linq;



public class EventTrigger
{
	public enum Condition {
		None,
		Auto,
		SameParty,
		Spellcard,
		ContactFriend,
		ContactEnemy,
		Attack,
		Defeat,
		Defeated,
		Win,
		HomebaseFallWin,
		TimeUp,
		Event01,
		Event02,
		Event03,
		Event04,
		Event05,
		Event06,
		Event07,
		Event08,
		Event09,
		Event10,
		PreSpellcardEnemy,
		Survive,
	}

	public enum Target {
		None,
		EnemyParty1,
		EnemyParty2,
		EnemyParty3,
		EnemyOutpost1,
		EnemyHomebase,
		EnemyOutpost2,
	}

	public EventID id;
	public CharID[] eventMembers;
	public float timingMin;
	/// <summary>
	/// Upper bound of the time window; IsInTime accepts t below timingMax + 1.
	/// </summary>
	public float timingMax = 250.0f;
	public Condition[] conditions;
	private Condition primeCondition;
	private Condition[] preconditionEvents;
	public Target target;

	public EventTrigger(int scenario, int chapter, int category, int index,
	                    PermanentCharID[] memberList,
	                    float timingMin, float timingMax,
	                    Condition[] conditions,
	                    Target target)
	{
		this.id = new EventID(scenario, chapter, category, index);
		// Converts the permanent IDs into character database IDs, which the checks compare with
		// CharStatus.charID.
		this.eventMembers = memberList.Select(pcid => pcid.ToCharDBID()).ToArray();
		this.timingMin = timingMin;
		this.timingMax = timingMax;
		this.conditions = conditions;
		this.primeCondition = FindPrimeCondition();
		// Intersect keeps the order of conditions and drops duplicates.
		this.preconditionEvents = conditions.Intersect(eventConditions).ToArray();
		this.target = target;
	}

	public EventTrigger(EventTrigger src) {
		// The copy starts unused whatever the state of src.
		Reset();
		this.id = src.id;
		// Members are copied into new CharIDs, while the condition arrays are assigned by
		// reference and so shared with src.
		this.eventMembers = src.eventMembers.Select(id => new CharID(id)).ToArray();
		this.timingMin = src.timingMin;
		this.timingMax = src.timingMax;
		this.conditions = src.conditions;
		this.primeCondition = src.primeCondition;
		this.preconditionEvents = src.preconditionEvents;
		this.target = src.target;
	}

	/// <summary>
	/// Order sets priority: FindPrimeCondition returns the first entry found, so conditions
	/// {Attack, Spellcard} give Spellcard. Auto and SameParty are not listed, so triggers with only
	/// those give None and are treated as auto triggers.
	/// </summary>
	private static Condition[] specialConditions = new Condition[] {
		Condition.Spellcard,
		Condition.PreSpellcardEnemy,
		Condition.ContactFriend,
		Condition.ContactEnemy,
		Condition.Attack,
		Condition.Defeat,
		Condition.Defeated,
		Condition.Win,
		Condition.HomebaseFallWin,
		Condition.TimeUp,
		Condition.Survive,
	};

	private static Condition[] eventConditions = new Condition[] {
		Condition.Event01,
		Condition.Event02,
		Condition.Event03,
		Condition.Event04,
		Condition.Event05,
		Condition.Event06,
		Condition.Event07,
		Condition.Event08,
		Condition.Event09,
		Condition.Event10,
	};

	private Condition FindPrimeCondition() {
		foreach(Condition spc in specialConditions) {
			if(conditions.Contains(spc)) {
				return spc;
			}
		}
		return Condition.None;
	}

	public struct EventID {
		public int scenario;
		public int chapter;
		public int category;
		public int index;

		public EventID(int scenario, int chapter, int category, int index) {
			this.scenario = scenario;
			this.chapter = chapter;
			this.category = category;
			this.index = index;
		}
	}

//
// utility
//

	public void Used() {
		isUsed = true;
	}

	public void Reset() {
		isUsed = false;
	}

	public bool isUsed {
		get; private set;
	}

//
// check
//

	public bool IsHitAutoTrigger(float t) {
		if(isUsed) { return false; }
		if(primeCondition != Condition.None) { return false; }
		if(!IsInTime(t)) { return false; }
		if(!IsHitEventConditions()) { return false; }
		return true;
	}

	public bool IsHitAutoTrigger(float t, CharStatus[] friendSurvivor, Target[] opponentSurvivor) {
		if(isUsed) { return false; }
		// Accepts auto triggers and Survive triggers. Survive also needs every event member among
		// the surviving friends, and the target, if set, among the surviving opponents.
		if(primeCondition != Condition.None && primeCondition != Condition.Survive) { return false; }
		if(!IsInTime(t)) { return false; }
		if(!IsHitEventConditions()) { return false; }
		if(primeCondition == Condition.Survive) {
			if(eventMembers.Length > 0 && !IsJoinAllMembers(friendSurvivor)) { return false; }
			if(target != Target.None && !(opponentSurvivor.Length > 0 && Array.IndexOf(opponentSurvivor, target) >= 0)) { return false; }
		}
		return true;
	}

	public bool IsHitSpellcard(float t, CharStatus caster) {
		if(isUsed) { return false; }
		if(primeCondition != Condition.Spellcard) { return false; }
		if(!IsInTime(t)) { return false; }
		// Only the first event member is compared with the caster; an empty list accepts any
		// caster.
		if((eventMembers.Length >= 1) && !IsMatch(eventMembers[0], caster.charID)) { return false; }
		if(!IsHitEventConditions()) { return false; }
		return true;
	}

	public bool IsHitSpellcard(float t, CharStatus player, Target opponent) {
		return IsHitTarget(t, player, opponent, Condition.Spellcard);
	}

	public bool IsCastingSpellcardByEnemy(float t, Target opponent) {
		if(isUsed) { return false; }
		if(primeCondition != Condition.PreSpellcardEnemy) { return false; }
		if(!IsInTime(t)) { return false; }
		if((target != Target.None) && (target != opponent)) { return false; }
		if(!IsHitEventConditions()) { return false; }
		return true;
	}

	public bool IsHitContactFriend(float t, CharStatus player1, CharStatus player2) {
		if(isUsed) { return false; }
		if(primeCondition != Condition.ContactFriend) { return false; }
		if(!IsInTime(t)) { return false; }
		// With two members, the contacting pair must match them in either order. With one member,
		// it may be either party. With none, any contact matches.
		if(eventMembers.Length >= 2) {
			if(!(
				(IsMatch(eventMembers[0], player1.charID) && IsMatch(eventMembers[1], player2.charID)) ||
				(IsMatch(eventMembers[0], player2.charID) && IsMatch(eventMembers[1], player1.charID))
			)) { return false; }
		} else if(eventMembers.Length >= 1) {
			if(!(IsMatch(eventMembers[0], player1.charID) || IsMatch(eventMembers[0], player2.charID))) { return false; }
		}
		if(!IsHitEventConditions()) { return false; }
		return true;
	}

	public bool IsHitContactEnemy(float t, CharStatus player, Target opponent) {
		return IsHitTarget(t, player, opponent, Condition.ContactEnemy);
	}

	public bool IsHitAttack(float t, CharStatus player, Target opponent) {
		return IsHitTarget(t, player, opponent, Condition.Attack);
	}

	public bool IsHitDefeat(float t, CharStatus player, Target opponent) {
		return IsHitTarget(t, player, opponent, Condition.Defeat);
	}

	public bool IsHitDefeated(float t, CharStatus player, Target opponent) {
		return IsHitTarget(t, player, opponent, Condition.Defeated);
	}

	/// <summary>
	/// Shared by the checks against an opponent: a target of None accepts any opponent, and only
	/// the first event member must be the acting character.
	/// </summary>
	private bool IsHitTarget(float t, CharStatus player, Target opponent, Condition cond) {
		if(isUsed) { return false; }
		if(primeCondition != cond) { return false; }
		if(!IsInTime(t)) { return false; }
		if((target != Target.None) && (target != opponent)) { return false; }
		if((eventMembers.Length >= 1) && !IsMatch(eventMembers[0], player.charID)) { return false; }
		if(!IsHitEventConditions()) { return false; }
		return true;
	}

	private bool IsHitEventConditions() {
		if(preconditionEvents.Length > 0) {
			// Every listed flag must be open; a trigger with no preconditions always passes this
			// step.
			return preconditionEvents.All(cond => CheckPreconditionEvent(cond));
		} else {
			return true;
		}
	}

	public bool IsJoinAllMembers(CharStatus[] partyMembers) {
		// An empty member list returns true.
		return eventMembers.All(m => partyMembers.Select(s => s.charID).Contains(m));
	}

	public bool IsSameParty(CharStatus[] partyMembers) {
		if(eventMembers.Length < 2) { return false; }
		int index1 = Array.FindIndex(partyMembers, p => IsMatch(eventMembers[0], p));
		int index2 = Array.FindIndex(partyMembers, p => IsMatch(eventMembers[1], p));
		// Clearing the low bit pairs indices 0–1, 2–3 and 4–5 into parties: indices 2 and 3 both
		// give 2 and so count as the same party, while 3 and 4 give 2 and 4 and so differ. A
		// member not found gives false.
		return (0 <= index1) && (0 <= index2) && ((index1 & ~1) == (index2 & ~1));
	}

	public bool IsDifferenceParty(CharStatus[] partyMembers) {
		if(eventMembers.Length < 2) { return false; }
		int index1 = Array.FindIndex(partyMembers, p => IsMatch(eventMembers[0], p));
		int index2 = Array.FindIndex(partyMembers, p => IsMatch(eventMembers[1], p));
		return (0 <= index1) && (0 <= index2) && ((index1 & ~1) != (index2 & ~1));
	}

	private bool IsMatch(CharID id1, CharStatus cs) {
		// A null status never matches.
		return (cs != null) ? IsMatch(id1, cs.charID) : false;
	}

	private bool IsMatch(CharID id1, CharID id2) {
		return id1.Equals(id2);
	}

	private bool IsInTime(float t) {
		// The window includes timingMin and ends just before timingMax + 1: min 0 and max 250
		// accept t in [0, 251).
		return (timingMin <= t) && (t < timingMax + 1);
	}

	private bool CheckPreconditionEvent(Condition cond) {
		if((Condition.Event01 <= cond) && (cond <= Condition.Event10)) {
			// Event01 becomes flag index 0 and Event10 becomes 9.
			int index = (int)cond - (int)Condition.Event01;
			return EventData.IsFlagJustOpened(id.scenario, id.chapter, index);
		} else {
			return false;
		}
	}

}
