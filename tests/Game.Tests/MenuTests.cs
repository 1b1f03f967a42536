/*
 * Drives the game's menu scenes end to end. Each test seeds the save and battle data, loads a
 * scene, sends commands through the base class's Do, steps frames with Run, RunUntil and the local
 * Reach helper, then checks the on-screen labels, the menu objects, the battle data and the
 * reloaded save. Several tests enter a scene directly, or call a handler by name, to reach what
 * the trial check would refuse. Every test ends by asserting that Engine recorded no exceptions.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The menus: party building, challenge mode, the onmyo editor, and the way from a menu into a battle.</summary>
public class MenuTests : GameTest
{
	/// <summary>
	/// Looked up from SceneTable on every read, not cached. The challenge test keeps one read and
	/// checks that the battle uses that same object.
	/// </summary>
	static BattleData battleData { get { return SceneTable.Asset<BattleData>("BattleData"); } }

	/// <summary>Steps frames until that scene is loaded and has run a little.</summary>
	static void Reach(string scene)
	{
		// Fails with the scene's name if it is not the loaded level within 5 seconds. The extra
		// 0.2 seconds lets the new scene's start-up run before the caller inspects it.
		Assert.True(RunUntil(() => Application.loadedLevelName == scene, 5f), "no " + scene);
		Run(0.2f);
	}

	static PartyMemberPanel Card(CharType type, int rank)
	{
		// Single throws unless exactly one panel matches both type and rank, so this also checks
		// that each character has just one card, whether slotted or listed.
		return Object.FindObjectsOfType<PartyMemberPanel>().Single(p => p.status.charID.type == type && p.status.charID.rank == rank);
	}

	/// <summary>The deck shown in the slots, as "Type rank", "-" for an empty slot.</summary>
	static string[] Slots(PartyMenu menu)
	{
		// Takes the first panel under each slot, or "-" where a slot has none. The null test goes
		// through Unity's Object-to-bool conversion.
		return menu.memberSlot.Select(s => s.GetComponentInChildren<PartyMemberPanel>()).Select(p => p ? p.status.charID.ToString() : "-").ToArray();
	}

	static void Unlock(params CharType[] types)
	{
		// Unlocks rank 0 of each type only; the rank-1 Reimu in the first test is unlocked
		// separately.
		foreach (var type in types)
			SaveData.UnlockChar(new CharID(type, 0), true);
	}

	static DeckData Deck(params CharType[] types)
	{
		// Fills member from index 0 with rank-0 IDs; later entries keep a new DeckData's defaults.
		var deck = new DeckData();
		for (int i = 0; i < types.Length; i++)
			deck.member[i] = new CharID(types[i], 0);
		return deck;
	}

	[Fact]
	public void APartyOfSixIsRefusedWhileASlotIsEmptyTooCostlyOrTwoOfOneTypeThenDecidedIntoTheSaveAndBattleData()
	{
		// Party building opens at chapter 1-4; the characters come from the save's unlocks.
		SaveData.UnlockChapter(1, 4, true);
		Unlock(CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin, CharType.Remilia, CharType.Frandre);
		// Rank-1 Reimu is needed for the step where a second Reimu is dropped into the deck.
		SaveData.UnlockChar(new CharID(CharType.Reimu, 1), true);
		// Challenge mode is behind the trial check: its party building is tried from behind it.
		Load("Challenge");
		Do("send ChallengeMenu.BuildParty1");
		Reach("Party");
		var menu = Object.FindObjectOfType<PartyMenu>();
		// Nine cards: the six unlocked above, rank-1 Reimu, and the rank-0 Reimu and Marisa
		// already in slots 3 and 4 of the starting deck.
		Assert.Equal(9, Object.FindObjectsOfType<PartyMemberPanel>().Length);
		Assert.Equal(new[] { "-", "-", "Reimu 0", "Marisa 0", "-", "-" }, Slots(menu));

		Do("send PartyMenu.Decide");
		Assert.True(Shows("パーティは必ず６人で組んで下さい。"));
		Do("press ＯＫ");

		Do("drag ルーミア > Slot1");
		Do("drag 大妖精 > Slot2");
		Do("drag チルノ > Slot5");
		Do("drag 紅　美鈴 > Slot6");
		// 98 is the cost of the full deck of Rumia, Daiyousei, Reimu 0, Marisa 0, Cirno and
		// Meirin. The saved-deck test reaches the same 98 with the same six.
		Assert.Equal("98", menu.totalCost.text);
		// Dropped on a slotted card, a card takes its place and sends it back to the list.
		Do("drag レミリア・スカーレット > ルーミア");
		Do("drag フランドール・スカーレット > 大妖精");
		Assert.Equal(new[] { "Remilia 0", "Frandre 0", "Reimu 0", "Marisa 0", "Cirno 0", "Meirin 0" }, Slots(menu));
		// Swapping Remilia and Frandre in for Rumia and Daiyousei raises 98 to 134. That is past
		// the limit of 120 named in the refusal that follows, and the total no longer shows white.
		Assert.Equal("134", menu.totalCost.text);
		Assert.NotEqual(menu.totalCost.color, Color.white);
		Do("send PartyMenu.Decide");
		Assert.True(Shows("パーティの合計コストを 120 以下にして下さい。"));
		Do("press ＯＫ");

		// A second Reimu sends the first out of its slot.
		Card(CharType.Reimu, 1).name = "Reimu1";
		Do("drag Reimu1 > レミリア・スカーレット");
		// Rank-1 Reimu takes slot 1, and the rank-0 Reimu leaves slot 3, which now shows "-".
		Assert.Equal(new[] { "Reimu 1", "Frandre 0", "-", "Marisa 0", "Cirno 0", "Meirin 0" }, Slots(menu));
		Do("send PartyMenu.Decide");
		Assert.True(Shows("パーティは必ず６人で組んで下さい。"));
		Do("press ＯＫ");

		Do("drag ルーミア > Slot3");
		Do("drag 大妖精 > フランドール・スカーレット");
		// This deck differs from the 98 one only in Reimu's rank, so 100 means rank 1 costs 2 more
		// than rank 0. At or under 120 the total is white again.
		Assert.Equal("100", menu.totalCost.text);
		Assert.Equal(Color.white, menu.totalCost.color);
		Do("send PartyMenu.Decide");
		Reach("Challenge");
		var expected = new[] { new CharID(CharType.Reimu, 1), new CharID(CharType.Daiyousei, 0), new CharID(CharType.Rumia, 0),
			new CharID(CharType.Marisa, 0), new CharID(CharType.Cirno, 0), new CharID(CharType.Meirin, 0) };
		// The player's half is the first six entries of battleData.member, holding charDB indices
		// in slot order.
		Assert.Equal(expected.Select(id => battleData.charDB.GetCharIndex(id)), battleData.member.Take(6));
		SaveData.Load();
		// The save is reloaded to prove the decided deck was written. Members are compared as
		// "Type rank" strings.
		Assert.Equal(expected.Select(id => id.ToString()), SaveData.lastSelectedParty.member.Select(id => id.ToString()));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void OpenedFromTheTitlePartyBuildingGoesBackToTheTitleKeepingEvenAnUnfinishedDeck()
	{
		SaveData.UnlockChapter(1, 4, true);
		Load("Title");
		Do("send TitleMenu.OpenParty");
		Reach("Party");
		// The right click takes Reimu out of slot 3, leaving only Marisa. Back keeps that
		// incomplete deck, and the save reads its empty members as "None 0".
		Do("click 博麗　霊夢 right");
		Do("send PartyMenu.Back");
		Reach("Title");
		SaveData.Load();
		Assert.Equal(new[] { "None 0", "None 0", "None 0", "Marisa 0", "None 0", "None 0" },
			SaveData.lastSelectedParty.member.Select(id => id.ToString()));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ChallengeWithALevelARandomEnemyAndAStageStartsTheBattleWithThoseMembersAgainstTheAI()
	{
		// The party screen opens with this deck, so Decide there accepts it unchanged and Rumia
		// shows on the challenge screen.
		SaveData.lastSelectedParty = Deck(CharType.Reimu, CharType.Marisa, CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin);
		Unlock(CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin);
		SaveData.UnlockStage("FoggyLake", true);
		// Challenge mode is behind the trial check and its unlock: tried from behind them.
		Load("Challenge");
		Do("send ChallengeMenu.BuildParty1");
		Reach("Party");
		Do("send PartyMenu.Decide");
		Reach("Challenge");
		Assert.True(Shows("ルーミア"));

		// A slider value of 1 gives AIDifficulty 10, asserted below. Another test has 0 giving 1
		// and 4/9 giving 5, so the asserts fit level = 1 + 9 × slider value.
		Do("send ChallengeMenu.ChangeAILevel 1");
		Do("send ChallengeMenu.BuildRandomParty");
		// A random enemy party shows six "？？？" labels in place of its members.
		Assert.Equal(6, Labels().Count(t => t == "？？？"));
		Do("send StageSelectButton.StartSelectStage");
		Do("press Stage FoggyLake");
		// Picking the stage sets battleData.sceneName at once. Half a second later the select
		// button shows the picked stage's sprite.
		Assert.Equal("FoggyLake", battleData.sceneName);
		Run(0.5f);
		Assert.Equal("Stage FoggyLake", Object.FindObjectOfType<StageSelectButton>().selectedStage.normalSprite);
		Do("send ChallengeMenu.Decide");
		Reach("Matching");

		var data = battleData;
		Assert.Equal(10, data.AIDifficulty);
		Assert.Equal("FoggyLake", data.sceneName);
		// Entries 6 to 11 of member are the enemy half. Each must resolve to a status, and the six
		// must all be of different types.
		var enemy = data.member.Skip(6).Select(i => data.charDB[i]).ToArray();
		Assert.All(enemy, s => Assert.NotNull(s));
		Assert.Equal(6, enemy.Select(s => s.charID.type).Distinct().Count());
		Assert.True(RunUntil(() => Object.FindObjectOfType<MatchingMenu>().decideButton.activeSelf, 5f));
		Assert.True(Shows("チャレンジモード") && Shows(enemy[0].charName));
		Do("press Decide");
		Reach("FoggyLake");
		// Waits for team 1's third party, the highest index in parties, before any pair is
		// checked.
		Assert.True(RunUntil(() => BattleManager.exists && BattleManager.instance.parties[1, 2], 10f));
		var batman = BattleManager.instance;
		Assert.Same(data, batman.battleData);
		for (int team = 0; team < 2; team++)
			for (int slot = 0; slot < 3; slot++) {
				// Each team's six entries form three pairs: entry 6 × team + 2 × slot leads and
				// the next entry follows. For example, team 1, slot 2 takes entries 10 and 11.
				Assert.Same(data.GetCharStatus(6 * team + 2 * slot), batman.parties[team, slot].leaderChar.status);
				Assert.Same(data.GetCharStatus(6 * team + 2 * slot + 1), batman.parties[team, slot].fellowChar.status);
			}
		// Team 0, slot 1 is led by entry 2, the third member of the deck set above, which is
		// Rumia.
		Assert.Equal("Rumia", batman.parties[0, 1].leaderChar.status.assetName);
		var ai = Object.FindObjectOfType<AIManager>();
		// The AI plays team 1, the enemy half, at the difficulty chosen in the menu.
		Assert.Equal(1, ai.teamID);
		Assert.Equal(10, ai.difficulty);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void OnmyoItemsChosenAndSavedToASlotAreThereOnReopeningAndDeleted()
	{
		// The editor is behind the trial check (and its items behind the save's unlocks): tried from behind them.
		Load("Onmyo");
		Run(0.2f);
		// Yin 2 and yan 8 are picked by index and their effect texts show. Saving puts the pair in
		// slot index 0, shown to the player as number 1.
		Do("send OnmyoSelectMenu.SetSelectedYin 2");
		Do("send OnmyoSelectMenu.SetSelectedYan 8");
		Assert.True(Shows("味方パーティの知力が5上昇する。") && Shows("味方パーティ全員のＨＰを200回復する。"));
		Do("send OnmyoSelectMenu.SaveCurrent");
		Assert.True(Shows("陰陽玉を1番に保存しました"));
		SaveData.Load();
		Assert.Equal(new[] { 2, 8 }, new[] { SaveData.GetOnmyoDama(0).yin, SaveData.GetOnmyoDama(0).yan });

		Load("Onmyo");
		Run(0.2f);
		var menu = Object.FindObjectOfType<OnmyoSelectMenu>();
		// A fresh load starts with no yin chosen (-1), even though a charm is saved.
		Assert.Equal(-1, menu.selectedYin);
		Do("send OnmyoSelectMenu.OpenSavedList");
		Assert.True(Shows("叡智") && Shows("恢癒"));
		// Only slot index 0 is filled, so the second saved item stays hidden.
		Assert.False(menu.savedItems[1].gameObject.activeSelf);
		// The button named Slot1 loads slot index 0. It restores that yin and yan, closes the list
		// and records 0 as the last slot used.
		Do("press Slot1");
		Assert.Equal(2, menu.selectedYin);
		Assert.Equal(8, menu.selectedYan);
		Assert.False(menu.savedList.activeSelf);
		Assert.Equal(0, SaveData.lastSelectedOnmyoSlot);

		Do("send OnmyoSelectMenu.OpenSavedList");
		// Deleting index 0 hides its item and removes its name from the screen; the reloaded save
		// has nothing in that slot.
		Do("send OnmyoSelectMenu.DeleteOnmyoDama 0");
		Assert.False(menu.savedItems[0].gameObject.activeSelf);
		Assert.False(Shows("叡智"));
		SaveData.Load();
		Assert.Null(SaveData.GetOnmyoDama(0));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACardClickedShowsItsStatusRightClickedLeavesTheSlotAndDoubleClickedOpensTheDetailUntilHidden()
	{
		Load("Party");
		Run(0.6f);
		var menu = Object.FindObjectOfType<PartyMenu>();
		Do("click 霧雨　魔理沙");
		Assert.True(menu.memberStatusPanel.gameObject.activeSelf);
		Assert.Equal("720", menu.memberStatusPanel.HP.text);
		Assert.Equal("恋符「マスタースパーク」", menu.memberStatusSpecaName.text);
		// A speca name ending in 」 sits 4 to the right, as on every other screen.
		Assert.Equal(4f, menu.memberStatusSpecaName.transform.localPosition.x);

		// With Reimu removed, Marisa is alone in the deck, so 22 is Marisa 0's cost. The status
		// panel opened by the earlier click closes.
		Do("click 博麗　霊夢 right");
		Assert.Equal(new[] { "-", "-", "-", "Marisa 0", "-", "-" }, Slots(menu));
		Assert.Equal("22", menu.totalCost.text);
		Assert.False(menu.memberStatusPanel.gameObject.activeSelf);
		// A right click on a card on the list does nothing.
		Do("click 博麗　霊夢 right");
		Assert.Equal("22", menu.totalCost.text);

		// After half a second the detail panel has slid in to x 0 with Marisa's detail texture.
		// The switch then shows her second spell card's name.
		Do("click 霧雨　魔理沙 double");
		Run(0.5f);
		Assert.Equal("shousai_Marisa0", menu.detailPanel.mainTexture.name);
		Assert.Equal(0f, menu.detailPanel.transform.localPosition.x);
		Assert.True(menu.detailPanel.collider2D.enabled);
		Assert.True(Shows("恋符「マスタースパーク」") && menu.detailSpecaSwitch.gameObject.activeSelf);
		Do("send PartyMenu.SwitchSpecaDetail");
		Assert.Equal("魔符「スターダストレヴァリエ」", menu.detailSpecaName.text);
		Do("send PartyMenu.HideDetail");
		// Hiding disables the collider at once. The slide out to a negative x and the texture's
		// release happen over the following half second.
		Assert.False(menu.detailPanel.collider2D.enabled);
		Run(0.5f);
		Assert.True(menu.detailPanel.transform.localPosition.x < 0f);
		Assert.Null(menu.detailPanel.mainTexture);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheListSortsByCostBothWaysByEachStatInTurnAndBySeriesOrName()
	{
		Unlock(CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin, CharType.Koakuma, CharType.Patchouli);
		SaveData.lastSelectedParty = new DeckData();
		Load("Party");
		Run(0.6f);
		var grid = Object.FindObjectOfType<PartyMenu>().memberGrid;
		// The cards in the order the grid lays them out.
		Func<CharStatus[]> order = () => grid.GetComponentsInChildren<PartyMemberPanel>()
			.OrderBy(p => -p.transform.localPosition.y).ThenBy(p => p.transform.localPosition.x)
			.Select(p => p.status).ToArray();
		// Maps the cards, in layout order, through one integer stat so a whole sort can be
		// compared as an array.
		Func<Func<CharStatus, int>, int[]> keys = key => order().Select(key).ToArray();

		Assert.Equal(new[] { "Reimu0", "Marisa0", "Rumia", "Daiyousei", "Cirno0", "Meirin0", "Koakuma", "Patchouli0" }, order().Select(c => c.assetName));
		Do("send PartyMemberGrid.ChangeSortMethodCost");
		Assert.Equal(new[] { 10, 12, 12, 14, 18, 22, 22, 24 }, keys(c => c.cost));
		// A second ChangeSortMethodCost reverses the order: ascending first, then descending.
		Do("send PartyMemberGrid.ChangeSortMethodCost");
		Assert.Equal(new[] { 24, 22, 22, 18, 14, 12, 12, 10 }, keys(c => c.cost));

		// Each ChangeSortMethodStat moves on to the next stat, HP first and then ATK. It sorts
		// high to low and shows the stat's name.
		Do("send PartyMemberGrid.ChangeSortMethodStat");
		Assert.True(Shows("ＨＰ"));
		Assert.Equal(new[] { 950, 800, 720, 700, 650, 650, 620, 600 }, keys(c => c.HP));
		Do("send PartyMemberGrid.ChangeSortMethodStat");
		Assert.True(Shows("攻撃"));
		Assert.Equal(new[] { 12, 10, 10, 10, 9, 8, 8, 7 }, keys(c => c.ATK));
		// Each card's list figure follows the stat sorted by.
		Assert.Equal("12", Card(CharType.Marisa, 0).listStatLabel.text);

		// The first name sort gives the order the screen opened with; a second one gives a
		// different order.
		Do("send PartyMemberGrid.ChangeSortMethodName");
		Assert.Equal(new[] { "Reimu0", "Marisa0", "Rumia", "Daiyousei", "Cirno0", "Meirin0", "Koakuma", "Patchouli0" }, order().Select(c => c.assetName));
		Do("send PartyMemberGrid.ChangeSortMethodName");
		Assert.Equal(new[] { "Marisa0", "Koakuma", "Daiyousei", "Cirno0", "Reimu0", "Patchouli0", "Meirin0", "Rumia" }, order().Select(c => c.assetName));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SavedDecksAreRefusedInTheTrialAndFromBehindItSavedLoadedAndDeleted()
	{
		Unlock(CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin);
		SaveData.lastSelectedParty = Deck(CharType.Reimu, CharType.Marisa, CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin);
		Load("Party");
		Run(0.6f);
		var menu = Object.FindObjectOfType<PartyMenu>();
		// Each refused handler shows the trial message. Once OK is pressed, both the save dialog
		// and the saved list are closed.
		foreach (var handler in new[] { "SaveDeck", "OpenSave", "OnmyoBuild" }) {
			Do("send PartyMenu." + handler);
			Assert.True(Shows("体験版では使用できません"), handler);
			Do("press ＯＫ");
			Assert.False(menu.saveDialog.activeSelf || menu.savedParty.activeSelf);
		}
		Assert.Equal("Party", Application.loadedLevelName);

		// From behind the check: the save dialog's OK with a name typed.
		Do("type PartyMenu.partyNameInput 幻想郷選抜チーム第一ム第一部隊");
		Do("send PartyMenu.ExecuteSaveDeck");
		// The saved name is the typed text cut to its first ten characters: the fifteen typed
		// become 幻想郷選抜チーム第一.
		Assert.True(Shows("パーティ「幻想郷選抜チーム第一」を保存しました"));
		SaveData.Load();
		Assert.Equal(1, SaveData.savedPartyCount);
		Assert.Equal("幻想郷選抜チーム第一", SaveData.GetSavedParty(0).name);

		// Emptying slots 3 and 5 gives loading the saved deck something to restore.
		Do("click ルーミア right");
		Do("click チルノ right");
		Assert.Equal(new[] { "Reimu 0", "Marisa 0", "-", "Daiyousei 0", "-", "Meirin 0" }, Slots(menu));
		// The saved list, opened as OpenSave opens it past the check: a saved deck clicked comes back.
		menu.mask.SetActive(true);
		menu.savedParty.SetActive(true);
		Assert.Contains("幻想郷選抜チーム第一", Labels());
		Do("press 幻想郷選抜チーム第一");
		Assert.False(menu.savedParty.activeSelf || menu.mask.activeSelf);
		Assert.Equal(new[] { "Reimu 0", "Marisa 0", "Rumia 0", "Daiyousei 0", "Cirno 0", "Meirin 0" }, Slots(menu));
		// The restored deck is the full six again, at the same 98 as in the first test.
		Assert.Equal("98", menu.totalCost.text);

		menu.savedParty.SetActive(true);
		Do("press Delete");
		Run(0.1f);
		Assert.DoesNotContain("幻想郷選抜チーム第一", Labels());
		SaveData.Load();
		Assert.Equal(0, SaveData.savedPartyCount);

		// A saved deck is listed when the screen opens.
		SaveData.SaveParty(SaveData.lastSelectedParty);
		Load("Party");
		Run(0.6f);
		// Passing true counts inactive items too, so this sees the single item for the one saved
		// deck even while the list is closed.
		Assert.Single(Object.FindObjectOfType<PartyMenu>().savedPartyList.gameObject.GetComponentsInChildren<PartySavedItem>(true));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheEnemyPartyOfChallengeModeMayGoOverCostIsWrittenToTheEnemyHalfAndNeverSaved()
	{
		Unlock(CharType.Remilia, CharType.Frandre, CharType.Patchouli, CharType.Sakuya);
		var enemy = new[] { CharType.Remilia, CharType.Frandre, CharType.Patchouli, CharType.Sakuya, CharType.Reimu, CharType.Marisa }
			.Select(t => battleData.charDB.GetCharIndex(new CharID(t, 0))).ToArray();
		Load("Challenge");
		// The enemy half, entries 6 to 11, is filled after the scene has loaded and before
		// BuildParty2 opens party building on it.
		enemy.CopyTo(battleData.member, 6);
		Do("send ChallengeMenu.BuildParty2");
		Reach("Party");
		var menu = Object.FindObjectOfType<PartyMenu>();
		Assert.Equal(new[] { "Remilia 0", "Frandre 0", "Patchouli 0", "Sakuya 0", "Reimu 0", "Marisa 0" }, Slots(menu));
		// 150 is over the 120 limit seen in the first test, yet Decide below accepts this enemy
		// party. The onmyo build button is hidden while the enemy party is edited.
		Assert.Equal("150", menu.totalCost.text);
		Assert.False(menu.onmyoBuildButton.gameObject.activeSelf);

		Do("click 博麗　霊夢 right");
		Do("click 霧雨　魔理沙 right");
		Do("send PartyMenu.Decide");
		Assert.True(Shows("パーティは必ず６人で組んで下さい。"));
		Do("press ＯＫ");
		Do("drag 霧雨　魔理沙 > Slot5");
		Do("drag 博麗　霊夢 > Slot6");
		Do("send PartyMenu.Decide");
		Reach("Challenge");
		// Marisa went back into slot 5 and Reimu into slot 6, so enemy[4] and enemy[5] come back
		// swapped.
		Assert.Equal(new[] { enemy[0], enemy[1], enemy[2], enemy[3], enemy[5], enemy[4] }, battleData.member.Skip(6));
		// The player's saved deck is untouched, and no save file is written for the enemy edit.
		Assert.Equal(new[] { "None 0", "None 0", "Reimu 0", "Marisa 0", "None 0", "None 0" },
			SaveData.lastSelectedParty.member.Select(id => id.ToString()));
		Assert.False(File.Exists(SaveData.filePath));

		// Back from party building the stage stays Random; Decide keeps a full enemy party and draws an unlocked stage.
		Assert.Equal(StageData.Random.sceneName, battleData.sceneName);
		Do("send ChallengeMenu.Decide");
		Reach("Matching");
		Assert.Equal(new[] { enemy[0], enemy[1], enemy[2], enemy[3], enemy[5], enemy[4] }, battleData.member.Skip(6));
		// With Random kept, Decide draws a stage. Hakurei is the only one this test's save leaves
		// to draw.
		Assert.Equal("Hakurei", battleData.sceneName);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheDetailOfACharacterWithoutASpellCardOpensAndShowsNone()
	{
		// The trial never unlocks 毛玉, who has no speca: its double click is tried from behind that check.
		Load("Party");
		Run(0.6f);
		var menu = Object.FindObjectOfType<PartyMenu>();
		menu.ShowDetail(battleData.charDB.GetCharStatus(new CharID(CharType.Zako, 0)));
		Run(0.5f);
		Assert.Equal(0f, menu.detailPanel.transform.localPosition.x);
		// With no spell card, the detail shows なし with cost 0 and hides the switch between spell
		// cards.
		Assert.Equal("なし", menu.detailSpecaName.text);
		Assert.Equal("0", menu.detailSpecaCost.text);
		Assert.False(menu.detailSpecaSwitch.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ChallengeFromTheTitleStartsAtLevelFiveWithARandomEnemyAndStageAndOffersOnlyTheTrialsUnlockedStages()
	{
		SaveData.UnlockStage("Koumakan", true);
		SaveData.UnlockStage("Alice House", true);
		Load("Title");
		// TitleMenu.GotoChallengeMode's way in, past the trial check.
		StageDB.GotoScene("Challenge");
		Reach("Challenge");
		// Entered from the title, the menu starts at AIDifficulty 5 with the slider at 4/9,
		// checked to 3 decimal places; 1 + 9 × 4/9 = 5.
		Assert.Equal(5, battleData.AIDifficulty);
		Assert.Equal(4f / 9f, Object.FindObjectOfType<ChallengeMenu>().aiLevelSlider.value, 3);
		Assert.Equal(6, Labels().Count(t => t == "？？？"));
		Assert.Equal(StageData.Random.sceneName, battleData.sceneName);
		Do("send StageSelectButton.StartSelectStage");
		var open = Object.FindObjectOfType<StageSelectButton>().stageButton.Where(b => b.isEnabled).Select(b => b.name);
		// Alice House is unlocked in the save, yet its button stays disabled; only Hakurei,
		// Koumakan and Random are enabled.
		Assert.Equal(new[] { "Stage Hakurei", "Stage Koumakan", "Stage Random" }, open);
		// A disabled stage takes no click.
		Do("press Stage Alice House");
		Assert.Equal(StageData.Random.sceneName, battleData.sceneName);
		Do("press Stage Random");

		// The level slider: its whole range is levels 1 to 10.
		Do("send ChallengeMenu.ChangeAILevel 0");
		Assert.Equal(1, battleData.AIDifficulty);
		Do("send ChallengeMenu.Decide");
		Reach("Matching");
		// With Random left selected, Decide draws one of the two enabled stages, and every enemy
		// entry is a valid charDB index.
		Assert.Contains(battleData.sceneName, new[] { "Hakurei", "Koumakan" });
		Assert.All(battleData.member.Skip(6), i => Assert.True(battleData.charDB.isValid(i)));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheOnmyoEditorRefusesAHalfCharmATwinAndAFullListAndWarnsOnLeavingWithNoneSaved()
	{
		Load("Title");
		// TitleMenu.OpenOnmyo's way in, past the trial check.
		StageDB.GotoScene("Onmyo");
		Reach("Onmyo");
		Do("send OnmyoSelectMenu.SetSelectedYin 0");
		Do("send OnmyoSelectMenu.SaveCurrent");
		Assert.True(Shows("両方を選択する必要があります。"));
		Do("press ＯＫ");

		Do("send OnmyoSelectMenu.Back");
		Assert.True(Shows("陰陽玉が１つも保存されていません。"));
		Do("press それは困る");
		Run(0.6f);
		Assert.Equal("Onmyo", Application.loadedLevelName);
		Assert.False(SystemMenu.isDialogBusy);

		Do("send OnmyoSelectMenu.SetSelectedYan 0");
		Do("send OnmyoSelectMenu.SaveCurrent");
		// Yin 0 and yan 0 go to slot 0; saving the same pair again is refused as a duplicate.
		Do("send OnmyoSelectMenu.SaveCurrent");
		Assert.True(Shows("既に同じ組み合わせの陰陽玉が"));
		Do("press ＯＫ");
		// Slot 1 onward is written directly with yin = slot % 7 and yan = slot. None of these
		// equals the pair (0, 3) saved next, so the refusal can only be for a full list. Slot 9,
		// for example, holds yin 2 and yan 9, as checked at the end.
		for (int slot = 1; slot < SaveData.OnmyoDamaCount; slot++)
			SaveData.SetOnmyoDama(slot, new OnmyoDama(slot % 7, slot));
		Do("send OnmyoSelectMenu.SetSelectedYan 3");
		Do("send OnmyoSelectMenu.SaveCurrent");
		Assert.True(Shows("これ以上陰陽玉を保存できません。"));
		Do("press ＯＫ");

		// With one saved, leaving goes straight back, the choice saved.
		Do("send OnmyoSelectMenu.Back");
		Reach("Title");
		SaveData.Load();
		// Leaving with charms saved goes straight to the title and records slot 0 as the last
		// used. The directly written slots are still in the reloaded save.
		Assert.Equal(0, SaveData.lastSelectedOnmyoSlot);
		Assert.Equal(9, SaveData.GetOnmyoDama(9).yan);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LeavingTheOnmyoEditorWithNoneSavedWhenThePlayerAgreesSavesAndGoesBack()
	{
		SaveData.playerName = "Alice";
		Load("Title");
		StageDB.GotoScene("Onmyo");
		Reach("Onmyo");
		Do("send OnmyoSelectMenu.Back");
		// Agreeing to leave with none saved still writes the save file before returning to the
		// title.
		Do("press かまわない");
		Reach("Title");
		Assert.True(File.Exists(SaveData.filePath));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void MatchingInTheTrialShowsBothTeamsGivesTheOwnerNoCharmAndHidesAPairWithAMemberMissing()
	{
		// A saved charm is not offered in the trial.
		SaveData.SetOnmyoDama(0, new OnmyoDama(1, 2));
		// Entry 11 is the follower of team 1's third pair (6 + 2 × 2 + 1), so that pair's frame is
		// the one hidden below.
		battleData.member[11] = -1;
		Load("Matching");
		var menu = Object.FindObjectOfType<MatchingMenu>();
		Assert.True(RunUntil(() => menu.decideButton.activeSelf, 5f));
		Assert.True(Shows("博麗神社") && Shows("紅魔館"));
		Assert.True(Shows(battleData.GetCharStatus(0).charName) && Shows(battleData.GetCharStatus(9).charName));
		// The first three frames are team 1's and the next three are team 2's. Only the last, the
		// pair missing entry 11, is hidden.
		Assert.Equal(new[] { true, true, true, true, true, false }, menu.partyFrame1.Concat(menu.partyFrame2).Select(f => f.gameObject.activeSelf));
		// The charm saved in slot 0 is not carried into the battle: the owner's yin and yan stay
		// -1, and both select buttons and the guide are hidden.
		Assert.Equal(new[] { -1, -1 }, new[] { battleData.onmyoDama[0].yin, battleData.onmyoDama[0].yan });
		Assert.False(menu.onmyoSelectButton[0].gameObject.activeSelf || menu.onmyoSelectButton[1].gameObject.activeSelf);
		Assert.False(menu.onmyoSelectGuide.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EveryMenuFadesInPlaysItsMusicTakesAnF12ScreenshotShowsADelayedDialogAndStacksNotices()
	{
		var dataPath = Application.dataPath;
		// dataPath points under saveRoot for the loop and is restored in finally, so a failing
		// scene cannot leave it changed.
		Application.dataPath = Path.Combine(saveRoot, "Data");
		try {
			foreach (var scene in new[] { "Party", "Challenge", "Onmyo", "Matching" }) {
				// The dialog is queued before the scene loads and must still appear once the new
				// scene has faded in.
				SystemMenu.DelayedDialog("お知らせ", scene + "で表示");
				Load(scene);
				// The fade starts fully black at once. The wait ends only when the fade-in has
				// finished and background music is playing.
				FadeManager.Fade(Color.black, 0f);
				Assert.True(RunUntil(() => !FadeManager.isFaded && !FadeManager.isFading && SoundManager.isPlayingBGM, 5f), scene);
				Assert.True(Shows(scene + "で表示"), scene);
				Do("press ＯＫ");

				Do("key F12");
				Engine.Step();
				// The recorded path is made absolute before its prefix is checked against
				// saveRoot's SS folder.
				Assert.StartsWith(Path.Combine(saveRoot, "SS"), Path.GetFullPath(Application.lastScreenshot));
				Assert.True(File.Exists(Application.lastScreenshot), scene);
				File.Delete(Application.lastScreenshot);

				SystemMenu.Notify("一");
				Run(0.5f);
				SystemMenu.Notify("二");
				Run(0.5f);
				SystemMenu.Notify("三");
				Run(1f);
				// Notices stack upward 30 apart, newest on the base line. On Party, with base
				// -336, the first sits at -276, the second at -306 and the third at -336.
				var baseLine = scene == "Onmyo" ? -360f : -336f;
				var notes = Object.FindObjectsOfType<SystemNotification>().OrderBy(n => n.label.text == "一" ? 0 : n.label.text == "二" ? 1 : 2);
				Assert.Equal(new[] { baseLine + 60f, baseLine + 30f, baseLine }, notes.Select(n => n.transform.localPosition.y));
				Assert.All(notes, n => Assert.Equal(-512f, n.transform.localPosition.x, 1));
			}
		} finally {
			Application.dataPath = dataPath;
		}
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>Reads the actor under the mouse each frame, after the selectors have set it and before the controllers clear it.</summary>
	class TargetProbe : MonoBehaviour
	{
		public BattleActor seen;
		void Update() { seen = ControllerBase.targetActor; }
	}

	[Fact]
	public void TheMouseOverAPartyOrAnOutpostMakesItTheTargetButNotOverACloakedEnemyOrADestroyedOutpost()
	{
		Load("Hakurei");
		Assert.True(RunUntil(() => BattleManager.exists && BattleManager.instance.hud.shown && BattleTime.time > 0f, 10f));
		var batman = BattleManager.instance;
		Object.DestroyImmediate(Object.FindObjectOfType<AIManager>().gameObject);
		var probe = new GameObject("Probe").AddComponent<TargetProbe>();
		// Puts the mouse on the screen point of a world position and steps one frame so the
		// selectors and the probe's Update run. It returns what the probe read.
		Func<Vector3, BattleActor> hover = at => {
			var p = Camera.main.WorldToScreenPoint(at);
			Do("mouse " + p.x + " " + p.y);
			Engine.Step();
			return probe.seen;
		};

		var enemy = batman.parties[1, 0];
		enemy.MoveTo(new Vector3(0f, 0f, 6f));
		Assert.True(RunUntil(() => !enemy.isInBase && !enemy.isMoving, 15f));
		Assert.Same(enemy, hover(enemy.position));
		enemy.BeginCloak();
		Run(0.1f);
		// A cloaked enemy under the mouse is not taken as the target.
		Assert.NotSame(enemy, hover(enemy.position));

		var outpost = batman.outposts[1, 2];
		Assert.Same(outpost, hover(outpost.position));
		outpost.Die();
		// The hover is retried only after the destroyed outpost's OutpostSelector child is gone.
		Assert.True(RunUntil(() => !outpost.GetComponentInChildren<OutpostSelector>(), 5f));
		Assert.NotSame(outpost, hover(outpost.position));
		Assert.Empty(Engine.exceptions);
	}
}
