using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Scenario mode: the chapter wheel, the plots before, during and after a chapter's battle, and what the save keeps.</summary>
public class ScenarioTests : GameTest
{
	static BattleManager batman { get { return BattleManager.instance; } }

	/// <summary>Waits until a line of a plot is shown whole, then clicks on, as the player does; other lines on the way
	/// are clicked past.</summary>
	static void Line(string text, float seconds = 20f)
	{
		Assert.True(RunUntil(() => {
			var cutin = Object.FindObjectOfType<EventCutIn>();
			if (!cutin || !cutin.next.activeSelf)
				return false;
			if (Shows(text))
				return true;
			Do("send EventCutIn.SkipCurrent");
			return false;
		}, seconds), text);
		Do("send EventCutIn.SkipCurrent");
	}

	/// <summary>From the wheel: opens the scenario, decides the chapter the wheel is on.</summary>
	static void DecideChapter()
	{
		Do("send ScenarioMenu.Decide");
		Do("send ScenarioMenu.Decide");
		Assert.True(RunUntil(() => Application.loadedLevelName == "PreMatch", 3f));
	}

	/// <summary>Runs until the condition holds, skipping whatever plot plays on the way.</summary>
	static bool Skip(System.Func<bool> condition, float seconds)
	{
		return RunUntil(() => {
			var cutin = Object.FindObjectOfType<EventCutIn>();
			if (cutin && !cutin.isDone)
				Do("send EventCutIn.SkipAll");
			return condition();
		}, seconds);
	}

	/// <summary>The match-up screen after the pre-match: Decide, then the battle opens with the parties on the field.</summary>
	static void Fight(string stage)
	{
		Assert.True(Skip(() => Application.loadedLevelName == "Matching", 60f));
		var matching = Object.FindObjectOfType<MatchingMenu>();
		Assert.True(RunUntil(() => matching.decideButton.activeSelf, 10f));
		Do("send MatchingMenu.Decide");
		Assert.True(RunUntil(() => Application.loadedLevelName == stage && BattleManager.exists && batman.parties[0, 1], 10f));
	}

	/// <summary>Skips every plot until the clock runs.</summary>
	static void SkipToBattle()
	{
		Assert.True(Skip(() => batman.hud.shown && BattleTime.time > 0f, 30f));
	}

	[Fact]
	public void ANewSaveOpensOnlyChapter1_1WhosePreMatchPlotBattleAndEventsPlay()
	{
		Load("Scenario");
		Run(0.5f);
		var menu = Object.FindObjectOfType<ScenarioMenu>();
		Assert.Equal(1, menu.scenarioPanel[0].numAvairable);
		Assert.All(menu.scenarioPanel.Skip(1), p => Assert.False(p.isEnable));
		Do("send ScenarioMenu.Decide");
		Do("send ScenarioMenu.WheelUp");
		Assert.Equal(1, menu.currentChapterID);
		Assert.True(menu.scenarioPanel[0].chapters[0].gameObject.activeSelf);
		Assert.False(menu.scenarioPanel[0].chapters[1].gameObject.activeSelf);
		Assert.True(RunUntil(() => Shows("宵闇の妖怪を退治しよう。"), 5f));
		Do("send ScenarioMenu.Decide");
		Assert.True(RunUntil(() => Application.loadedLevelName == "PreMatch", 3f));

		// The pre-match plot, with a character who only appears in plots.
		Line("幻想郷が紅い霧に包まれた。");
		Line("さあ、紅い夜の始まりよ。");
		Assert.True(Shows("レミリア・スカーレット"));
		Line("まったく、洗濯物が乾かないじゃない。");
		Line("異変解決なら私も行くぜ！");

		// The battle: Reimu and Marisa against the chapter's enemy, then its opening plot.
		Fight("Hakurei");
		Assert.Equal("宵闇の妖怪", batman.battleData.teamName[1]);
		Assert.Equal(CharType.Rumia, batman.parties[1, 1].leaderChar.status.charID.type);
		Assert.Equal(CharType.Daiyousei, batman.parties[1, 1].fellowChar.status.charID.type);
		Assert.Equal(CharType.Reimu, batman.parties[0, 1].leaderChar.status.charID.type);
		Line("あなたは食べてもいい人類？");
		Line("良薬は口に苦しって言葉、知ってる？");
		Assert.True(RunUntil(() => batman.hud.shown && BattleTime.time > 0f, 5f));

		// The timed event at 60 s.
		Line("そろそろ敵の本陣を攻めようぜ。", 90f);
		Assert.True(BattleTime.time >= 60f);
		Assert.True(SaveData.IsAchivementOpen(1, 1, 3));
	}

	[Fact]
	public void WinningPlaysTheWinPlotAndSavesTheNextChapterAndTheEventsSeen()
	{
		Load("Scenario");
		Run(0.5f);
		DecideChapter();
		Fight("Hakurei");
		SkipToBattle();

		// Reimu's party knocks the enemy out: "attacks" and "defeats" events.
		var reimu = batman.parties[0, 1];
		var enemy = batman.parties[1, 1];
		enemy.Damage(reimu, enemy.currentHP, false);
		Line("敵のパーティを狙えば、自動で攻撃するわ。");
		Line("一丁あがり！");
		batman.outposts[1, 1].Damage(reimu, batman.outposts[1, 1].currentHP, false);
		Line("これで一安心ね。", 30f);
		Line("チャプター1-2が解放されました！");
		Line("ルーミアが編成できるようになりました！");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Scenario", 10f));

		SaveData.Load();
		Assert.True(SaveData.IsChapterUnlocked(1, 2));
		Assert.False(SaveData.IsChapterUnlocked(1, 3));
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Rumia, 0)));
		Assert.True(SaveData.IsAchivementOpen(1, 1, 1));
		Assert.True(SaveData.IsAchivementOpen(1, 1, 2));
		Assert.False(SaveData.IsAchivementOpen(1, 1, 3));
		// Back on the wheel, the new chapter is the one selected.
		Run(0.5f);
		var menu = Object.FindObjectOfType<ScenarioMenu>();
		Assert.Equal(2, menu.currentChapterID);
		Assert.Equal(2, menu.scenarioPanel[0].numAvairable);
		Assert.True(Shows("霧の湖には氷の妖精がいる。"));
	}

	[Fact]
	public void LosingPlaysTheLosePlotAndKeepsNothingOfTheBattle()
	{
		Load("Scenario");
		Run(0.5f);
		DecideChapter();
		Fight("Hakurei");
		SkipToBattle();

		var enemy = batman.parties[1, 1];
		enemy.Damage(batman.parties[0, 1], enemy.currentHP, false);
		Line("一丁あがり！");
		Assert.True(SaveData.IsAchivementOpen(1, 1, 2));
		batman.outposts[0, 1].Damage(enemy, batman.outposts[0, 1].currentHP, false);
		Line("……出直しね。", 30f);
		Assert.True(RunUntil(() => Application.loadedLevelName == "Scenario", 10f));
		Assert.False(Shows("解放されました"));

		Assert.False(SaveData.IsChapterUnlocked(1, 2));
		Assert.False(SaveData.IsAchivementOpen(1, 1, 1));
		Assert.False(SaveData.IsAchivementOpen(1, 1, 2));
	}

	[Fact]
	public void AChapterWithoutItsPlotPlaysThePlaceholderPlot()
	{
		Load("Scenario");
		Run(0.5f);
		var chapter = Object.FindObjectOfType<ScenarioMenu>().eventDB.GetChapterData(1, 1);
		var plots = chapter.plots;
		chapter.plots = plots.Where(p => p.triggerIndex != 10).ToArray();
		try {
			DecideChapter();
			Line("Chapter 1-1:11");
			Line("プロットデータが見つかりません");
			Assert.True(RunUntil(() => Application.loadedLevelName == "Matching", 10f));
		} finally {
			chapter.plots = plots;
		}
	}

	[Fact]
	public void Scenario2StaysLockedInTheTrialAndItsChapterPlaysFromBehindTheCheck()
	{
		SaveData.UnlockChapter(2, 1, true);
		Load("Scenario");
		Run(0.5f);
		var menu = Object.FindObjectOfType<ScenarioMenu>();
		Assert.False(menu.scenarioPanel[1].isEnable);
		Do("send ScenarioMenu.SelectScenario 2");
		Do("send ScenarioMenu.Decide");
		Assert.Equal(0, menu.currentChapterID);

		// Behind the check: the chapter the menu would hand to the event manager.
		EventManager.instance.scenarioID = 2;
		EventManager.instance.chapterID = 1;
		EventManager.instance.Begin();
		Fight("Hakugyoku Stair");
		Assert.Equal(CharType.Youmu, batman.parties[1, 2].leaderChar.status.charID.type);
		SkipToBattle();
		batman.outposts[1, 1].Damage(batman.parties[0, 1], batman.outposts[1, 1].currentHP, false);
		Line("亡霊は集めた春を返した。", 30f);
		Line("シナリオ「永夜異変」が解放されました！");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Scenario", 10f));
		Run(0.5f);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void InChapter1_2TheEnemyCastsItsSpellCardAtTheEventTimeAndTheCastPlotPlays()
	{
		SaveData.UnlockChapter(1, 2, true);
		Load("Scenario");
		Run(0.5f);
		Do("send ScenarioMenu.Decide");
		Do("send ScenarioMenu.WheelUp");
		Do("send ScenarioMenu.Decide");
		Fight("FoggyLake");
		SkipToBattle();
		// Reimu goes at Cirno once she is out; the AI holds its card for the event time.
		var cirno = batman.parties[1, 1];
		Assert.True(RunUntil(() => cirno.isAlive, 15f));
		batman.parties[0, 1].Follow(cirno);
		Line("氷符「アイシクルフォール」！", 60f);
		Assert.True(BattleTime.time >= 20f);
		Line("スペルカードが来るわ、範囲から逃げて！");
		Assert.True(SaveData.IsAchivementOpen(1, 2, 1));
	}

	[Fact]
	public void AnEnemyCastTriggerThatNeedsAnEventWaitsUntilThatEventIsSeenInTheBattle()
	{
		var trigger = new EventTrigger(0, 1, EventData.CategoryBattle, 1, new PermanentCharID[0], 20f, 250f,
			new[] { EventTrigger.Condition.PreSpellcardEnemy, EventTrigger.Condition.Event01 }, EventTrigger.Target.EnemyParty1);
		EventData.ClearFlags();
		Assert.False(trigger.IsCastingSpellcardByEnemy(30f, EventTrigger.Target.EnemyParty1));
		EventData.OpenFlag(EventData.FindTrigger(0, 1, 0));
		Assert.True(trigger.IsCastingSpellcardByEnemy(30f, EventTrigger.Target.EnemyParty1));
	}

	[Fact]
	public void Chapter1_3WonAfterCirnosSpellCardHitAddsTheExtraEndingAndItsUnlocksOpenThePartyBuild()
	{
		SaveData.UnlockChapter(1, 2, true);
		SaveData.UnlockChapter(1, 3, true);
		Load("Scenario");
		Run(0.5f);
		Do("send ScenarioMenu.Decide");
		Do("send ScenarioMenu.WheelUp");
		Do("send ScenarioMenu.WheelUp");
		Do("send ScenarioMenu.Decide");
		Fight("Koumakan");
		// The chapter puts Cirno and Daiyousei beside Reimu and Marisa.
		var cirno = batman.parties[0, 0];
		Assert.Equal(CharType.Cirno, cirno.leaderChar.status.charID.type);
		Assert.Equal(CharType.Daiyousei, cirno.fellowChar.status.charID.type);
		SkipToBattle();

		var enemy = batman.parties[1, 1];
		cirno.MoveTo(enemy.position);
		Assert.True(RunUntil(() => cirno.isAlive, 10f));
		batman.FireSpellCard(cirno, 0, new BattleActor[] { enemy }, Vector3.forward, 10f);
		Line("見たか、あたいのスペルカード！", 30f);
		var home = batman.outposts[1, 1];
		home.Damage(cirno, home.currentHP, false);
		Line("うう、お嬢様に叱られる……", 60f);
		Line("チャプター1-4が解放されました！");
		Line("チルノが編成できるようになりました！");
		Line("小悪魔が編成できるようになりました！");
		Line("あたいのおかげね！");
		Line("大妖精が編成できるようになりました！");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Scenario", 10f));

		SaveData.Load();
		Assert.True(SaveData.IsPartyBuildUnlocked());
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Cirno, 0)));
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Daiyousei, 0)));
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Meirin, 0)));
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Koakuma, 0)));
		// With the party build open, the next chapter goes through the Party screen.
		Run(0.5f);
		Assert.Equal(4, Object.FindObjectOfType<ScenarioMenu>().currentChapterID);
		Do("send ScenarioMenu.Decide");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Party", 3f));
	}
}
