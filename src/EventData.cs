/*
 * Holds the fixed table of scenario event triggers and answers which of them apply to a given
 * chapter, phase and ally lineup. Every lookup filters by scenario and chapter, then by category
 * and members, and hands out fresh EventTrigger copies, so marking one used leaves the table
 * untouched. OpenFlag marks a trigger used and, for indices below MaxAchivement, records it both
 * in the per-battle justOpened flags and in save data. Win and lose lookups also require any
 * Event01–Event10 conditions to have been opened during this battle, which is why ClearFlags has
 * to run between battles.
 */
using System.Collections.Generic;
using System.Linq;
using Condition = EventTrigger.Condition;
using Target = EventTrigger.Target;

/// <summary>
/// シナリオイベントのトリガー表と、その検索 (シナリオ・チャプター・トリガー番号は0～)。
/// トリガーは1戦で1回しか使えないので、表の中身ではなくコピーを渡す。
/// </summary>
public static class EventData
{
	/// <summary>試合前 (PreMatch シーン)</summary>
	public const int CategoryMatching = 0;
	/// <summary>戦闘中 (開幕・時間・生存・スペカ・攻撃・撃破・被撃破)</summary>
	public const int CategoryBattle = 1;
	/// <summary>勝利後</summary>
	public const int CategoryWin = 2;
	/// <summary>敗北・引き分け後</summary>
	public const int CategoryLose = 3;

	/// <summary>
	/// トリガー番号がこれ未満のものが実績 (イベント番号つき、フラグ Event01～Event10)
	/// </summary>
	public const int MaxAchivement = 10;

	/// <summary>
	/// Shared empty member list for triggers that need no particular ally.
	/// </summary>
	static readonly PermanentCharID[] NoMember = new PermanentCharID[]{};
	static readonly PermanentCharID Reimu = new PermanentCharID(CharType.Reimu, -1);
	static readonly PermanentCharID Marisa = new PermanentCharID(CharType.Marisa, -1);
	static readonly PermanentCharID Cirno = new PermanentCharID(CharType.Cirno, -1);
	static readonly PermanentCharID Daiyousei = new PermanentCharID(CharType.Daiyousei, -1);

	/// <summary>
	/// Shared empty condition list for triggers that fire on category and timing alone.
	/// </summary>
	static readonly Condition[] NoCondition = new Condition[]{};

	//トリガー表
	static readonly EventTrigger[] table = new EventTrigger[] {
		// 1-1
		new EventTrigger(0, 0, CategoryMatching, 10, NoMember, 0f, 250f, NoCondition, Target.None),	// プロローグ
		new EventTrigger(0, 0, CategoryBattle, 11, NoMember, 0f, 250f, NoCondition, Target.None),		// 開幕
		new EventTrigger(0, 0, CategoryBattle, 0, new []{ Reimu }, 0f, 250f, new []{ Condition.Attack }, Target.EnemyParty1),	// 霊夢が敵を攻撃
		new EventTrigger(0, 0, CategoryBattle, 1, NoMember, 0f, 250f, new []{ Condition.Defeat }, Target.EnemyParty1),		// 敵を撃破
		new EventTrigger(0, 0, CategoryBattle, 2, NoMember, 60f, 250f, NoCondition, Target.None),		// 60秒経過
		new EventTrigger(0, 0, CategoryWin, 12, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(0, 0, CategoryLose, 13, NoMember, 0f, 250f, NoCondition, Target.None),
		// 1-2
		new EventTrigger(0, 1, CategoryBattle, 0, NoMember, 20f, 250f, new []{ Condition.PreSpellcardEnemy }, Target.EnemyParty1),	// 敵のスペルカード
		new EventTrigger(0, 1, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(0, 1, CategoryLose, 11, NoMember, 0f, 250f, NoCondition, Target.None),
		// 1-3
		new EventTrigger(0, 2, CategoryBattle, 0, new []{ Cirno }, 0f, 250f, new []{ Condition.Spellcard }, Target.None),	// チルノのスペルカードが命中
		new EventTrigger(0, 2, CategoryBattle, 1, new []{ Daiyousei }, 0f, 250f, new []{ Condition.Defeated }, Target.None),	// 大妖精が撃破された
		new EventTrigger(0, 2, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(0, 2, CategoryWin, 11, new []{ Cirno }, 0f, 250f, new []{ Condition.Event01 }, Target.None),	// イベント1を見ていれば
		new EventTrigger(0, 2, CategoryLose, 12, NoMember, 0f, 250f, NoCondition, Target.None),
		// 1-4
		new EventTrigger(0, 3, CategoryMatching, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(0, 3, CategoryBattle, 0, new []{ Reimu }, 120f, 250f, new []{ Condition.Survive }, Target.EnemyHomebase),	// 霊夢が120秒生き残る
		new EventTrigger(0, 3, CategoryBattle, 1, new []{ Reimu, Marisa }, 10f, 250f, new []{ Condition.SameParty }, Target.None),	// 霊夢と魔理沙が同じパーティ
		new EventTrigger(0, 3, CategoryWin, 11, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(0, 3, CategoryLose, 12, NoMember, 0f, 250f, NoCondition, Target.None),
		// 2-1
		new EventTrigger(1, 0, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		// 3-1
		new EventTrigger(2, 0, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		// 4-1
		new EventTrigger(3, 0, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		// 4-2
		new EventTrigger(3, 1, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		// 5-1
		new EventTrigger(4, 0, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		// 6-1 ～ 6-5
		new EventTrigger(5, 0, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(5, 1, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(5, 2, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(5, 3, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
		new EventTrigger(5, 4, CategoryWin, 10, NoMember, 0f, 250f, NoCondition, Target.None),
	};

	//この戦闘で開いたフラグ (キーはセーブと同じ)
	static readonly DictionaryBit32<short> justOpened = new DictionaryBit32<short>();

	/// <summary>
	/// Linear scan of the whole table for one scenario/chapter pair; every lookup below starts from
	/// here.
	/// </summary>
	static IEnumerable<EventTrigger> InChapter(int scenario, int chapter)
	{
		return table.Where(t => t.id.scenario == scenario && t.id.chapter == chapter);
	}

	//イベントメンバーが全員味方にいて、同パーティ指定ならそれも満たす
	static bool IsMemberReady(EventTrigger trigger, CharStatus[] allyStatus)
	{
		// Triggers whose listed members are not all among the allies are never handed out;
		// SameParty additionally requires those members to share a party.
		if (!trigger.IsJoinAllMembers(allyStatus)) return false;
		if (trigger.conditions.Contains(Condition.SameParty) && !trigger.IsSameParty(allyStatus)) return false;
		return true;
	}

	//条件にあるイベントフラグが全てこの戦闘で開いている
	static bool IsEventFlagsOpened(EventTrigger trigger)
	{
		// Event01..Event10 map to flags 0..9 by subtracting Event01, so Event01 checks flag 0; a
		// trigger with no event conditions passes, because All over an empty sequence is true.
		return trigger.conditions
			.Where(c => Condition.Event01 <= c && c <= Condition.Event10)
			.All(c => IsFlagJustOpened(trigger.id.scenario, trigger.id.chapter, c - Condition.Event01));
	}

	static EventTrigger[] Aggregate(int scenario, int chapter, int category, CharStatus[] allyStatus)
	{
		// Each match is copied, so its used state lives on the copy and the shared table stays
		// reusable for the next battle.
		return InChapter(scenario, chapter)
			.Where(t => t.id.category == category && IsMemberReady(t, allyStatus))
			.Select(t => new EventTrigger(t))
			.ToArray();
	}

	/// <summary>
	/// 実績 (イベント番号つきトリガー) の数
	/// </summary>
	public static int GetAchivementNum(int scenario, int chapter)
	{
		// Counts distinct indices below 10, so chapter 0-0, with indices 10, 11, 0, 1, 2, 12 and
		// 13, reports 3.
		return InChapter(scenario, chapter).Select(t => t.id.index).Where(i => i < MaxAchivement).Distinct().Count();
	}

	public static EventTrigger FindTrigger(int scenario, int chapter, int index)
	{
		// Returns null when no trigger has that index; otherwise the first match in table order is
		// copied.
		var trigger = InChapter(scenario, chapter).FirstOrDefault(t => t.id.index == index);
		return trigger == null ? null : new EventTrigger(trigger);
	}

	/// <summary>
	/// この戦闘で開いたフラグを消す
	/// </summary>
	public static void ClearFlags()
	{
		// Without this, flags opened in an earlier battle stay set and would satisfy Event
		// conditions in the next one.
		justOpened.Clear();
	}

	/// <summary>
	/// 戦闘中のトリガー (味方の編成で起こりうるもの)
	/// </summary>
	public static IEnumerable<EventTrigger> AggregateForBattle(int scenario, int chapter, CharStatus[] allyStatus)
	{
		return Aggregate(scenario, chapter, CategoryBattle, allyStatus);
	}

	/// <summary>
	/// 試合前のトリガー。複数あれば番号の大きいもの
	/// </summary>
	public static EventTrigger FindForMatching(int scenario, int chapter, CharStatus[] allyStatus)
	{
		// The highest index wins: with triggers 10 and 11 both ready it returns 11, and null when
		// none qualify.
		return Aggregate(scenario, chapter, CategoryMatching, allyStatus).OrderByDescending(t => t.id.index).FirstOrDefault();
	}

	public static EventTrigger[] AggregateForWin(int scenario, int chapter, CharStatus[] allyStatus)
	{
		// For example, win trigger 11 of chapter 0-2 needs Cirno among the allies and flag 0
		// opened this battle, which OpenFlag sets when that chapter's trigger 0 fires.
		return Aggregate(scenario, chapter, CategoryWin, allyStatus).Where(t => IsEventFlagsOpened(t)).ToArray();
	}

	public static EventTrigger[] AggregateForLose(int scenario, int chapter, CharStatus[] allyStatus)
	{
		return Aggregate(scenario, chapter, CategoryLose, allyStatus).Where(t => IsEventFlagsOpened(t)).ToArray();
	}

	/// <summary>
	/// トリガーを使用済みにし、実績ならフラグを開いてセーブデータにも記録する
	/// </summary>
	public static void OpenFlag(EventTrigger trigger)
	{
		// The copy is marked used whether or not it counts as an achievement.
		trigger.Used();
		var id = trigger.id;
		if (id.index < MaxAchivement)
		{
			// Table ids are 0-based while save keys are 1-based, hence the +1s: trigger index 0 of
			// chapter 0-2 sets bit 0 under the key for 1-3 and opens achievement 1 of chapter 1-3.
			justOpened[SaveInstance.CalcTriggerKey(id.scenario + 1, id.chapter + 1), id.index] = true;
			SaveData.OpenAchivement(id.scenario + 1, id.chapter + 1, id.index + 1, true);
		}
	}

	/// <summary>
	/// この戦闘でフラグ (0～9 = Event01～Event10) が開いたか
	/// </summary>
	public static bool IsFlagJustOpened(int scenario, int chapter, int flag)
	{
		// Builds the same 1-based key as OpenFlag, so a flag set there is found here.
		return justOpened[SaveInstance.CalcTriggerKey(scenario + 1, chapter + 1), flag];
	}
}
