// The menus' scenes: party building, challenge mode, the onmyo editor, and Matching, the way from a menu into a battle
// (PreMatch is the scenario's). Slots, saved items and buttons are named so that the player's lines can reach them.
using System;
using System.Linq;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterMenus()
	{
		Scene("Party", () => Add<PartyMenu>(m => {
			m.battleData = Asset<BattleData>("BattleData");
			var skillDB = Asset<SkillDB>("SkillDB");
			m.memberPanelPrefab = Asset<GameObject>("UI/PartyMemberPanel");
			m.savedPartyPrefab = Asset<GameObject>("UI/PartySavedItem");
			m.mask.SetActive(false);
			// The six slots "Slot1".."Slot6", and "Outside", the area around them that takes a card out of the party.
			m.memberSlot = Enumerable.Range(0, 6).Select(i => MemberSlot("Slot" + (i + 1), m, i)).ToArray();
			m.outsideMemberSlot = MemberSlot("Outside", m, -1);
			StatusPanel(m.memberStatusPanel, skillDB);
			Child(m.memberStatusPanel.gameObject, m.memberStatusFaceIcon, m.memberStatusSpecaName, m.memberStatusSpecaCost, m.memberStatusCharName);
			m.partyStatusPanel = Enumerable.Range(0, 3).Select(i => StatusPanel(Make<PartyMemberStatusPanel>("Party" + (i + 1), m.gameObject), skillDB)).ToArray();
			m.memberGrid.sortStatLabel = m.sortStatLabel;
			m.memberGrid.maxPerLine = 2;
			m.memberGrid.cellWidth = 240f;
			m.memberGrid.cellHeight = 40f;
			m.savedParty.SetActive(false);
			m.saveDialog.SetActive(false);
			Child(m.savedParty, m.savedPartyList);
			Child(m.saveDialog, m.partyNameInput);
			m.savedPartyList.arrangement = UIGrid.Arrangement.Vertical;
			// The detail view slides in from the left; hidden, it waits off-screen.
			m.detailPanel.gameObject.AddComponent<BoxCollider2D>();
			Drop(m.detailTween);
			var slide = m.detailPanel.gameObject.AddComponent<TweenPosition>();
			slide.from = new Vector3(-1024f, 0f, 0f);
			slide.to = Vector3.zero;
			slide.duration = 0.3f;
			slide.enabled = false;
			EventDelegate.Set(slide.onFinished, new EventDelegate(m.OnFinishHideDetail));
			m.detailTween = slide;
			StatusPanel(m.detailStatusPanel, skillDB);
			Child(m.detailPanel.gameObject, m.detailSpecaName, m.detailSpecaDesc, m.detailSpecaCost, m.detailStatusPanel,
				m.detailSpecaArea, m.detailSpecaAreaRoot, m.detailSpecaSwitch, m.detailFlavorText);
		}));

		Scene("Challenge", () => {
			var battleData = Asset<BattleData>("BattleData");
			Add<ChallengeMenu>(m => {
				m.battleData = battleData;
				m.stageDB = Asset<StageDB>("StageDB");
				// The slider's changes go to ChangeAILevel with its value, as the scene wires it.
				EventDelegate.Set(m.aiLevelSlider.onChange, new EventDelegate(m, "ChangeAILevel") {
					parameters = new[] { new EventDelegate.Parameter(m.aiLevelSlider, "value") } });
				// The twelve members shown, "Member1".."Member12": the player's team, then the enemy's.
				m.display = Enumerable.Range(0, BattleData.MemberSize).Select(i => MemberDisplay("Member" + (i + 1), m.gameObject)).ToArray();
			});
			StageSelect(battleData);
		});

		Scene("Onmyo", () => Add<OnmyoSelectMenu>(m => {
			var battleData = Asset<BattleData>("BattleData");
			m.onmyoDB = battleData.onmyoDB;
			m.onmyoYinItemPrefab = Asset<GameObject>("UI/OnmyoYinItem");
			m.onmyoYanItemPrefab = Asset<GameObject>("UI/OnmyoYanItem");
			m.selectedYin = -1;
			m.selectedYan = -1;
			m.savedList.SetActive(false);
			// The ten saved slots, "Slot1".."Slot10", each a button that picks its charm.
			m.savedItems = Enumerable.Range(0, SaveData.OnmyoDamaCount).Select(i => OnmyoButton("Slot" + (i + 1), m.savedList, battleData)).ToArray();
		}));

		Scene("Matching", () => Add<MatchingMenu>(m => {
			m.battleData = Asset<BattleData>("BattleData");
			var skillDB = Asset<SkillDB>("SkillDB");
			m.teamName = new[] { Make<UILabel>("TeamName1", m.gameObject), Make<UILabel>("TeamName2", m.gameObject) };
			foreach (var label in m.teamName)
				label.width = 300;
			m.partyFrame1 = Enumerable.Range(0, 3).Select(i => PartyFrame("Party" + (i + 1), m.gameObject, skillDB)).ToArray();
			m.partyFrame2 = Enumerable.Range(0, 3).Select(i => PartyFrame("Party" + (i + 4), m.gameObject, skillDB)).ToArray();
			m.vsParticle.gameObject.AddComponent<ParticleRenderer>();
			// The charm buttons of the two teams, "Onmyo1" and "Onmyo2", their pull-down marks and flashes; the owner's opens
			// the panel of saved charms "Saved1".."Saved10".
			m.onmyoSelectGuide.SetActive(false);
			m.onmyoSelectButton = new[] { OnmyoButton("Onmyo1", m.gameObject, m.battleData), OnmyoButton("Onmyo2", m.gameObject, m.battleData) };
			m.onmyoSelectPulldown = m.onmyoSelectButton.Select(b => Make<UISprite>("Pulldown", b.gameObject).gameObject).ToArray();
			m.onmyoSelectFlash = m.onmyoSelectButton.Select(b => (UITweener)Make<TweenAlpha>("Flash", b.gameObject)).ToArray();
			foreach (var flash in m.onmyoSelectFlash)
				flash.enabled = false;
			m.savedOnmyoDama = Enumerable.Range(0, SaveData.OnmyoDamaCount).Select(i => OnmyoButton("Saved" + (i + 1), m.onmyoSelectPanel, m.battleData)).ToArray();
			m.selectSE = new[] { Asset<AudioClip>("Sound/onmyo open"), Asset<AudioClip>("Sound/onmyo close"), Asset<AudioClip>("Sound/onmyo select") };
			// "Decide", wired to MatchingMenu.Decide; it shows once the teams are shown.
			m.decideButton.name = "Decide";
			m.decideButton.SetActive(false);
			var decide = m.decideButton.AddComponent<UIButton>();
			EventDelegate.Set(decide.onClick, new EventDelegate(m.Decide));
		}));
	}

	static PartyMemberSlot MemberSlot(string name, PartyMenu menu, int slotID)
	{
		return Make<PartyMemberSlot>(name, menu.gameObject, s => {
			s.menu = menu;
			s.slotID = slotID;
			s.gameObject.AddComponent<BoxCollider2D>();
		});
	}

	/// <summary>A status panel's placeholders, and an icon for every skill type.</summary>
	static PartyMemberStatusPanel StatusPanel(PartyMemberStatusPanel panel, SkillDB skillDB)
	{
		panel.skillDB = skillDB;
		panel.skillIcon = SkillIcons(panel.gameObject);
		Resources.Fill(panel);
		return panel;
	}

	static UITexture[] SkillIcons(GameObject parent)
	{
		return Enum.GetValues(typeof(SkillType)).Cast<SkillType>().Select(t => Make<UITexture>("Skill" + ((int)t + 1), parent)).ToArray();
	}

	static PartyMemberDisplay MemberDisplay(string name, GameObject parent)
	{
		return Make<PartyMemberDisplay>(name, parent, d => {
			d.stars = Enumerable.Range(0, 3).Select(i => Make<UISprite>("Star" + (i + 1), d.gameObject).gameObject).ToArray();
			d.charName = Make<UILabel>("CharName", d.gameObject);
			d.charName.width = 160;
			d.specaName = Make<UILabel>("SpecaName", d.gameObject);
			d.specaName.width = 160;
		});
	}

	static MatchingPartyFrame PartyFrame(string name, GameObject parent, SkillDB skillDB)
	{
		return Make<MatchingPartyFrame>(name, parent, f => {
			f.skillDB = skillDB;
			f.facePanel = new[] { Make<UITexture>("Face1", f.gameObject), Make<UITexture>("Face2", f.gameObject) };
			f.charName = new[] { Make<UILabel>("CharName1", f.gameObject), Make<UILabel>("CharName2", f.gameObject) };
			f.skillIcon = SkillIcons(f.gameObject);
			foreach (var icon in f.skillIcon)
				icon.gameObject.SetActive(false);
		});
	}

	/// <summary>The stage picker: the chosen stage's button, and the list of every battle stage and "Random", each a
	/// button named by its sprite ("Stage Hakurei") that sends its sprite to SelectStage.</summary>
	static void StageSelect(BattleData battleData)
	{
		Add<StageSelectButton>(s => {
			s.battleData = battleData;
			s.selectedStage.gameObject.AddComponent<UISprite>();
			EventDelegate.Set(s.selectedStage.onClick, new EventDelegate(s.StartSelectStage));
			s.stageList.SetActive(false);
			var scenes = Asset<StageDB>("StageDB").GetBattleStageList().Select(d => d.sceneName).Concat(new[] { StageData.Random.sceneName });
			s.stageButton = scenes.Select(scene => {
				var sprite = Make<UISprite>("Stage " + scene, s.stageList);
				sprite.spriteName = sprite.name;
				sprite.gameObject.AddComponent<BoxCollider2D>();
				var button = sprite.gameObject.AddComponent<UIButton>();
				EventDelegate.Set(button.onClick, new EventDelegate(s, "SelectStage") { parameters = new[] { new EventDelegate.Parameter(sprite, null) } });
				return button;
			}).ToArray();
		});
	}

	/// <summary>A charm button: its click runs OnmyoSelectButton.Select, as the scene wires it.</summary>
	static OnmyoSelectButton OnmyoButton(string name, GameObject parent, BattleData battleData)
	{
		var item = Make<OnmyoSelectButton>(name, parent, b => {
			b.battleData = battleData;
			b.button = b.GetComponent<UIButton>();
		});
		EventDelegate.Set(item.button.onClick, new EventDelegate(item.Select));
		return item;
	}

	/// <summary>An object under a parent holding T, its fields preset and then its other placeholders made, as the
	/// scene's hierarchy has it.</summary>
	static T Make<T>(string name, GameObject parent, Action<T> preset = null) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		var c = go.AddComponent<T>();
		if (preset != null)
			preset(c);
		Resources.Fill(c);
		return c;
	}
}
