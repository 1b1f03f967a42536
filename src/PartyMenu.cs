/*
 * Drives a party-building screen where character panels created in Start sit either in a grid or
 * in numbered member slots, and every placement change is mirrored into currentDeck. Deck entries
 * are grouped in pairs, so slot index/2 picks the party status panel that UpdatePartyStatus
 * refreshes, together with the total cost. SetMember, SwapMember and RejectSameTypeChar move
 * panels and keep the deck in step. A detail view loads its texture through a coroutine and
 * releases it after hiding. Saving, loading and deciding validate currentDeck and write it through
 * SaveData before a scene chosen by game mode is loaded; Start must run first because it assigns
 * currentDeck.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;

public class PartyMenu : MonoBehaviour
{
	public BattleData battleData;
	public GameObject memberPanelPrefab;
	public GameObject savedPartyPrefab;
	public UIButton onmyoBuildButton;
	
	public GameObject mask;
	
	public PartyMemberSlot outsideMemberSlot;
	public PartyMemberSlot[] memberSlot;
	
	public PartyMemberStatusPanel memberStatusPanel;
	public UITexture memberStatusFaceIcon;
	public UILabel memberStatusSpecaName;
	public UILabel memberStatusSpecaCost;
	public UILabel memberStatusCharName;
	
	public PartyMemberStatusPanel[] partyStatusPanel;
	
	/// <summary>
	/// Applied to totalCost when the summed cost exceeds DeckData.TotalCostLimit; otherwise the
	/// color captured in Start is restored.
	/// </summary>
	static readonly Color OverCostColor = UTG.Utils.ColorRGB(255, 48, 0);
	public UILabel totalCost;
	
	public PartyMemberGrid memberGrid;
	public UILabel sortStatLabel;
	
	public GameObject savedParty;
	public GameObject saveDialog;
	public UIGrid savedPartyList;
	public UIInput partyNameInput;
	
	public UITexture detailPanel;
	public UITweener detailTween;
	public UILabel detailSpecaName;
	public UILabel detailSpecaDesc;
	public UILabel detailSpecaCost;
	public PartyMemberStatusPanel detailStatusPanel;
	
	public SpecaAreaRenderer detailSpecaArea;
	public Transform detailSpecaAreaRoot;
	public UISprite detailSpecaSwitch;
	public UILabel detailFlavorText;
	
	public AudioClip slotSE;
	public AudioClip switchSE;
	
	/// <summary>
	/// Read from the label in Start before any cost update, so the normal color can be restored
	/// when the total drops back under the limit.
	/// </summary>
	Color totalCostColor;
	
	/// <summary>
	/// Zero means not yet captured; the label's width is read on the first SelectMember and passed
	/// to AdjustLabelWidth on every later call.
	/// </summary>
	int memberStatusSpecaNameWidth;
	
	/// <summary>
	/// Fills the shared status panel with one character's stats, face, name and speca, then shows
	/// it; a character without a speca prefab shows なし with cost 0.
	/// </summary>
	public void SelectMember(PartyMemberPanel member)
	{
		if (memberStatusSpecaNameWidth == 0) {
			memberStatusSpecaNameWidth = memberStatusSpecaName.width;
		}
		
		memberStatusPanel.Setup(new BattleActor.Status(member.status), false);
		memberStatusFaceIcon.mainTexture = member.status.faceIcon;
		memberStatusCharName.text = member.status.charName;

		if (member.status.specaPrefab) {
			string specaName = member.status.specaPrefab.specaName;
			memberStatusSpecaName.text = specaName;
			// A name ending in '」' is shifted 4 units right; the same rule is used for every speca
			// name label.
			memberStatusSpecaName.transform.localPosition = (specaName[specaName.Length-1] == '」') ? Vector3.right*4f : Vector3.zero;
			UTG.Utils.AdjustLabelWidth(memberStatusSpecaName, memberStatusSpecaNameWidth);
			memberStatusSpecaCost.text = member.status.specaPrefab.cost.ToString();
		}
		else {
			memberStatusSpecaName.text = "なし";
			memberStatusSpecaName.transform.localPosition = Vector3.zero;
			UTG.Utils.AdjustLabelWidth(memberStatusSpecaName, memberStatusSpecaNameWidth);
			memberStatusSpecaCost.text = "0";
		}
		
		memberStatusPanel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// A negative index sends the panel back to the grid. The panel's previous slot is cleared
	/// first, so moving from slot 1 to slot 4 empties deck entry 1, refreshes pair 0, fills entry 4
	/// and refreshes pair 2.
	/// </summary>
	public void SetMember(int index, PartyMemberPanel member)
	{
		if (member && member.slotID >= 0) {
			currentDeck.member[member.slotID].Apply(null);
			UpdatePartyStatus(member.slotID/2);
		}

		if (index >= 0) {
			// The first slotted character of the same type is sent back to the grid before this
			// one is placed; the panel's own old entry was already cleared above.
			RejectSameTypeChar(member.status.charID.type);
			memberGrid.RemoveChild(member);
			member.Expand();
			member.transform.SetParent(memberSlot[index].transform, false);
			member.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member.gameObject);
			currentDeck.member[index].Apply(member.status.charID);
			UpdatePartyStatus(index/2);
		}
		else {
			// The panel receives StartDragging and then StopDragging with the grid's GameObject
			// before the grid takes it back; SwapMember repeats these steps whenever a panel
			// returns to the grid.
			member.Shrink();
			member.SendMessage("StartDragging");
			member.SendMessage("StopDragging", memberGrid.gameObject);
			memberGrid.AddChild(member, true);
		}
		// A negative slotID marks a panel in the grid; SetMember and SwapMember test slotID >= 0
		// to find slotted panels.
		member.slotID = index;
	}
	
	/// <summary>
	/// Both slotted: the panels trade slots and deck entries. One slotted: it returns to the grid
	/// and the other takes its slot. Neither slotted: nothing moves and only the slotIDs are
	/// exchanged.
	/// </summary>
	public void SwapMember(PartyMemberPanel member1, PartyMemberPanel member2)
	{
		int index1 = member1.slotID;
		int index2 = member2.slotID;

		if (index1 >= 0 && index2 >= 0) {
			member1.Expand();
			member1.transform.SetParent(memberSlot[index2].transform, false);
			member1.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member1.gameObject);
			
			member2.Expand();
			member2.transform.SetParent(memberSlot[index1].transform, false);
			member2.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member2.gameObject);
			
			currentDeck.member[index1].Apply(member2.status.charID);
			currentDeck.member[index2].Apply(member1.status.charID);

			// Slots pair up, so indexes 2 and 3 both give party 1; when both fall in one pair it
			// is refreshed once.
			var group1 = index1 / 2;
			var group2 = index2 / 2;
			if (group1 != group2) {
				UpdatePartyStatus(group1);
				UpdatePartyStatus(group2);
			}
			else {
				UpdatePartyStatus(group1);
			}
		}
		else if (index1 >= 0) {
			// The type check runs only for the panel entering from the grid; in the both-slotted
			// branch the set of deck characters stays the same.
			RejectSameTypeChar(member2.status.charID.type);
			
			member1.Shrink();
			member1.SendMessage("StartDragging");
			member1.SendMessage("StopDragging", memberGrid.gameObject);
			memberGrid.AddChild(member1, true);
			
			memberGrid.RemoveChild(member2);
			member2.Expand();
			member2.transform.SetParent(memberSlot[index1].transform, false);
			member2.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member2.gameObject);
			
			currentDeck.member[index1].Apply(member2.status.charID);
			UpdatePartyStatus(index1/2);
		}
		else if (index2 >= 0) {
			RejectSameTypeChar(member1.status.charID.type);
			
			member2.Shrink();
			member2.SendMessage("StartDragging");
			member2.SendMessage("StopDragging", memberGrid.gameObject);
			memberGrid.AddChild(member2, true);
			
			memberGrid.RemoveChild(member1);
			member1.Expand();
			member1.transform.SetParent(memberSlot[index2].transform, false);
			member1.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member1.gameObject);
			
			currentDeck.member[index2].Apply(member1.status.charID);
			UpdatePartyStatus(index2/2);
		}
		
		member1.slotID = index2;
		member2.slotID = index1;
	}
	
	/// <summary>
	/// FindIndex returns only the first deck entry with this type; if no panel sits in that slot,
	/// nothing changes.
	/// </summary>
	void RejectSameTypeChar(CharType type)
	{
		int index = System.Array.FindIndex(currentDeck.member, (CharID id) => id.type == type);
		if (index >= 0) {
			var dstPanel = memberSlot[index].GetComponentInChildren<PartyMemberPanel>();
			if (dstPanel) {
				SetMember(-1, dstPanel);
			}
		}
	}

	/// <summary>
	/// Reads entries partyID*2 and partyID*2+1, e.g. partyID 1 reads entries 2 and 3. One missing
	/// character gives a single-character status, and two missing clear the panel. The total then
	/// sums the whole deck, with entries whose status is null counting 0.
	/// </summary>
	void UpdatePartyStatus(int partyID)
	{
		CharStatus status1 = battleData.charDB.GetCharStatus(currentDeck.member[partyID*2]);
		CharStatus status2 = battleData.charDB.GetCharStatus(currentDeck.member[partyID*2+1]);
		
		if (status1 == null && status2 == null) {
			partyStatusPanel[partyID].Setup(null, false);
		}
		else if (status1 == null) {
			partyStatusPanel[partyID].Setup(new BattleActor.Status(status2), false);
		}
		else if (status2 == null) {
			partyStatusPanel[partyID].Setup(new BattleActor.Status(status1), false);
		}
		else {
			partyStatusPanel[partyID].Setup(new BattleActor.Status(status1, status2), false);
		}
		
		int cost = currentDeck.member.Sum((id) => {
			CharStatus status = battleData.charDB.GetCharStatus(id);
			return (status != null) ? status.cost : 0;
		});
		totalCost.text = cost.ToString();
		
		// Only a strictly greater total counts as over; a total equal to the limit keeps the
		// normal color.
		if (cost > DeckData.TotalCostLimit) {
			totalCost.color = OverCostColor;
		}
		else {
			totalCost.color = totalCostColor;
		}
	}
	
	/// <summary>
	/// Non-playable characters get only a notice sound. A load still running is stopped before the
	/// new one starts, so an older request cannot fill the panel with the previous character's
	/// data.
	/// </summary>
	public void ShowDetail(CharStatus status)
	{
		if (!status.charID.isPlayable) {
			SoundManager.NoticeSE();
			return;
		}
		
		SoundManager.DecideSE();
		
		if (loadCoroutine != null) {
			StopCoroutine(loadCoroutine);
		}

		displayedStatus = status;
		loadCoroutine = LoadDetailTexture();
		StartCoroutine(loadCoroutine);
	}

	/// <summary>
	/// Character whose details are loading or shown; read by the load coroutine and by
	/// SwitchSpecaDetail.
	/// </summary>
	CharStatus displayedStatus;
	
	/// <summary>
	/// True while the alternative speca is shown; reset to false on each new detail load.
	/// </summary>
	bool isAlternative;
	int detailSpecaNameWidth;
	
	/// <summary>
	/// Polls the asynchronous load once per frame; if the asset is null it ends without opening the
	/// panel.
	/// </summary>
	IEnumerator LoadDetailTexture()
	{
		var req = Resources.LoadAsync<Texture2D>(displayedStatus.detailTexturePath);

		while (!req.isDone) {
			yield return null;
		}
		
		if (req.asset == null) {
			yield break;
		}
		
		detailPanel.mainTexture = (Texture2D)req.asset;
		
		isAlternative = false;
		// 90 degrees marks the primary speca; SwitchSpecaDetail turns the switch to -90 for the
		// alternative.
		detailSpecaSwitch.transform.rotation = Quaternion.Euler(0f, 0f, 90f);

		SetupSpecaDetail(displayedStatus.specaPrefab);
		// The switch appears only when the character has an alternative speca.
		detailSpecaSwitch.gameObject.SetActive(displayedStatus.specaPrefabAlt != null);
		
		detailFlavorText.text = displayedStatus.detailFlavorText;
		detailStatusPanel.Setup(new BattleActor.Status(displayedStatus), true);
		detailTween.PlayForward();
		// The panel's collider is enabled only once the panel is filled and opening, and
		// HideDetail disables it again.
		detailPanel.collider2D.enabled = true;
		
		// Cleared so the next ShowDetail does not stop a coroutine that has already finished.
		loadCoroutine = null;
	}
	
	public void SwitchSpecaDetail()
	{
		SoundManager.PlaySE(switchSE);
		
		isAlternative = !isAlternative;
		
		if (isAlternative) {
			detailSpecaSwitch.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
			SetupSpecaDetail(displayedStatus.specaPrefabAlt);
		}
		else {
			detailSpecaSwitch.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			SetupSpecaDetail(displayedStatus.specaPrefab);	
		}
	}
	
	/// <summary>
	/// Shows name, description, cost and area for the given speca, or なし, an empty description and
	/// cost 0 when it is null; the name width is captured once, as in SelectMember.
	/// </summary>
	void SetupSpecaDetail(SpecaBehaviour speca)
	{
		if (detailSpecaNameWidth == 0) {
			detailSpecaNameWidth = detailSpecaName.width;
		}

		// A character without a speca shows なし, as the member panel does; a name must not be
		// empty, because the last character is read.
		string specaName = speca ? speca.specaName : "なし";
		detailSpecaName.text = specaName;
		detailSpecaName.transform.localPosition = (specaName[specaName.Length-1] == '」') ? Vector3.right*4f : Vector3.zero;
		UTG.Utils.AdjustLabelWidth(detailSpecaName, detailSpecaNameWidth);

		detailSpecaDesc.text = speca ? speca.specaDesc : string.Empty;
		detailSpecaCost.text = speca ? speca.cost.ToString() : "0";
		detailSpecaArea.SetSpeca(speca, detailSpecaAreaRoot);
	}
	
	public void HideDetail()
	{
		SoundManager.CancelSE();
		
		detailTween.PlayReverse();
		detailPanel.collider2D.enabled = false;
	}
	
	/// <summary>
	/// Releases the texture only when the panel's local x is below zero; at any other position the
	/// texture stays assigned.
	/// </summary>
	public void OnFinishHideDetail()
	{
		if (detailPanel.transform.localPosition.x < 0f) {
			var tex = detailPanel.mainTexture;
			detailPanel.mainTexture = null;
			Resources.UnloadAsset(tex);
		}
	}
	
	IEnumerator loadCoroutine;
	/// <summary>
	/// Deck being edited; assigned in Start and changed in place by every slot change.
	/// </summary>
	DeckData currentDeck;
	
	/// <summary>
	/// True when the second controller builds the opponent party in challenge mode; that party is
	/// read from and written to the upper half of battleData.member, may exceed the cost limit and
	/// cannot be saved.
	/// </summary>
	bool isBuildingEnemyParty {
		get {
			return battleData.gameMode == BattleData.GameMode.SingleChallenge &&
				battleData.controllerType == BattleData.ControllerType.Player2;
		}
	}
	
	/// <summary>
	/// Cost overrun passes for an enemy party. Cost and member-count errors show a dialog and
	/// return false, and any other error value returns false without a dialog.
	/// </summary>
	bool ValidateCurrentDeck()
	{
		DeckError error = currentDeck.Validate(battleData.charDB);
		switch (error) {
		case DeckError.NoError:
			return true;
			
		case DeckError.CostOver:
			if (isBuildingEnemyParty) {
				return true;
			}
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("コストオーバー", "パーティの合計コストを 120 以下にして下さい。");
			break;
			
		case DeckError.NotEnough:
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("メンバー不足", "パーティは必ず６人で組んで下さい。");
			break;
		}
		
		return false;
	}
	
	public void SaveDeck()
	{
		if (Version.isDemo) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		
		if (isBuildingEnemyParty) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("保存できません", "チャレンジモードの敵パーティは保存できません。");
			return;
		}
		
		if (!ValidateCurrentDeck()) {
			return;
		}
		
		// A saved deck with the same combination blocks the save and names the existing party;
		// otherwise the name dialog opens with an empty, focused input.
		var existingDeck = SaveData.FindSavedParty(currentDeck);
		if (existingDeck != null) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("保存済み", "既に同じ組み合わせのパーティが保存されています。\nパーティ名：" + existingDeck.name);
		}
		else {
			SoundManager.DecideSE();
			mask.SetActive(true);
			savedParty.SetActive(false);
			saveDialog.SetActive(true);
			partyNameInput.value = string.Empty;
			partyNameInput.isSelected = true;
		}
	}
	
	/// <summary>
	/// A name longer than DeckNameLength is cut to that length, e.g. 10 characters with a limit of
	/// 8 keep the first 8. The new list item receives currentDeck.Clone() rather than currentDeck,
	/// which keeps being edited.
	/// </summary>
	public void ExecuteSaveDeck()
	{
		string partyName = partyNameInput.value;
		if (partyName.Length > DeckData.DeckNameLength) {
			partyName = partyName.Substring(0, DeckData.DeckNameLength);
		}
		partyNameInput.value = string.Empty;
		currentDeck.name = partyName;

		SaveData.SaveParty(currentDeck);
		SaveData.Save();
		PartySavedItem item = NGUITools.AddChild(savedPartyList.gameObject, savedPartyPrefab).GetComponent<PartySavedItem>();
		item.Setup(this, currentDeck.Clone());
		savedPartyList.Reposition();
		
		SoundManager.SelectSE();
		// An empty name gets the generic message without quoting the party name.
		if (string.IsNullOrEmpty(partyName)) {
			SystemMenu.Notify("パーティを保存しました");
		}
		else {
			SystemMenu.Notify("パーティ「" + partyName + "」を保存しました");
		}
		
		mask.SetActive(false);
		savedParty.SetActive(false);
		saveDialog.SetActive(false);
	}
	
	public void CancelSaveDeck()
	{
		SoundManager.CancelSE();
		
		mask.SetActive(false);
		savedParty.SetActive(false);
		saveDialog.SetActive(false);
	}
	
	public void OpenSave()
	{
		if (Version.isDemo) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		
		SoundManager.DecideSE();
		mask.SetActive(true);
		savedParty.SetActive(true);
		saveDialog.SetActive(false);
	}
	
	/// <summary>
	/// Null data closes the overlays with a cancel sound. Otherwise every slotted panel is returned
	/// to the grid first, then each saved member is looked up in the grid and placed in slot i; a
	/// character with no grid panel, such as a locked one, is logged and its slot stays empty.
	/// </summary>
	public void LoadDeck(DeckData data)
	{
		mask.SetActive(false);
		savedParty.SetActive(false);
		saveDialog.SetActive(false);

		if (data == null) {
			SoundManager.CancelSE();
			return;
		}
		
		SoundManager.PlaySE(slotSE);
		// Each slot is queried once, in order, so sending one slot's panel to the grid does not
		// affect the lookup of later slots.
		foreach (var panel in memberSlot.Select((PartyMemberSlot slot)=>slot.GetComponentInChildren<PartyMemberPanel>())) {
			if (panel != null) {
				SetMember(-1, panel);
			}
		}

		for (int i=0; i<data.member.Length; i++) {
			var panel = memberGrid.FindChild(data.member[i]);
			if (panel != null) {
				SetMember(i, panel);
			}
			else {
				Debug.LogError("Saved party member not found. " + data.member[i]);
			}
		}
	}
	
	/// <summary>
	/// An enemy party fills battleData.member from TeamMemberSize onward. A player party fills the
	/// lower half only in challenge mode and is stored as lastSelectedParty in every non-enemy
	/// case.
	/// </summary>
	public void Decide()
	{
		if (!ValidateCurrentDeck()) {
			return;
		}
		
		if (isBuildingEnemyParty) {
			for (int i=0; i<BattleData.TeamMemberSize; i++) {
				battleData.member[BattleData.TeamMemberSize+i] = battleData.charDB.GetCharIndex(currentDeck.member[i]);
			}
		}
		else {
			if (battleData.gameMode == BattleData.GameMode.SingleChallenge) {
				for (int i=0; i<BattleData.TeamMemberSize; i++) {
					battleData.member[i] = battleData.charDB.GetCharIndex(currentDeck.member[i]);
				}
			}
			SaveData.lastSelectedParty = currentDeck;
			SaveData.Save();
		}
		
		SoundManager.DecideSE();
		
		switch (battleData.gameMode) {
		case BattleData.GameMode.SingleScenario:
			StageDB.GotoScene("PreMatch");
			break;
		case BattleData.GameMode.SingleChallenge:
			StageDB.GotoScene("Challenge");
			break;
		case BattleData.GameMode.MultiIPMatch:
		case BattleData.GameMode.MultiLobbyMatch:
			StageDB.GotoScene("Room");
			break;
		default:
			StageDB.GotoScene("Title");
			break;
		}
	}
	
	/// <summary>
	/// Keeps the edited deck as lastSelectedParty without validation, except for an enemy party;
	/// the scene choice matches Decide except that scenario mode goes back to Scenario.
	/// </summary>
	public void Back()
	{
		SoundManager.CancelSE();

		if (!isBuildingEnemyParty) {
			SaveData.lastSelectedParty = currentDeck;
			SaveData.Save();
		}
		
		switch (battleData.gameMode) {
		case BattleData.GameMode.SingleScenario:
			StageDB.GotoScene("Scenario");
			break;
		case BattleData.GameMode.SingleChallenge:
			StageDB.GotoScene("Challenge");
			break;
		case BattleData.GameMode.MultiIPMatch:
		case BattleData.GameMode.MultiLobbyMatch:
			StageDB.GotoScene("Room");
			break;
		default:
			StageDB.GotoScene("Title");
			break;
		}
	}
	
	/// <summary>
	/// Demo builds and a locked build feature show a dialog instead of changing scene.
	/// </summary>
	public void OnmyoBuild()
	{
		if (Version.isDemo) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		
		if (!SaveData.IsOnmyoBuildUnlocked()) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不可能", "陰陽玉編集は、シナリオ「永花の章」のチャプター１を\nクリアして、陰陽玉を手に入れてからでなければ選択で\nきません。");
			return;
		}
		
		SoundManager.DecideSE();
		StageDB.GotoScene("Onmyo");
	}
	
	/// <summary>
	/// For an enemy party, a fresh deck is filled from the upper half of battleData.member,
	/// skipping indexes the character DB reports invalid; otherwise the last selected party is
	/// edited. Panels are created only for unlocked characters, so a locked deck member leaves its
	/// slot empty.
	/// </summary>
	void Start()
	{
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);
		
		if (!SaveData.IsOnmyoBuildUnlocked()) {
			onmyoBuildButton.defaultColor = Color.gray;
			onmyoBuildButton.hover = Color.gray;
			onmyoBuildButton.pressed = Color.gray;
		}
		
		if (isBuildingEnemyParty) {
			onmyoBuildButton.gameObject.SetActive(false);
			currentDeck = new DeckData();
			for (int i=0; i<BattleData.TeamMemberSize; i++) {
				int charIndex = battleData.member[BattleData.TeamMemberSize+i];
				if (battleData.charDB.isValid(charIndex)) {
					CharID charID = battleData.charDB.db[charIndex].charID;
					currentDeck.member[i].Apply(charID);
				}
			}
		}
		else {
			currentDeck = SaveData.lastSelectedParty;
		}

		memberStatusPanel.gameObject.SetActive(false);
		outsideMemberSlot.collider2D.enabled = false;
		detailTween.ResetToBeginning();
		
		// Must come before the UpdatePartyStatus calls below, which may replace the color.
		totalCostColor = totalCost.color;
		
		foreach (var status in battleData.charDB.allPlayableChar) {
			if (!SaveData.IsCharUnlocked(status.charID)) {
				continue;
			}
			
			PartyMemberPanel item = NGUITools.AddChild(memberGrid.gameObject, memberPanelPrefab).GetComponent<PartyMemberPanel>();
			item.Setup(this, -1, status);
			memberGrid.AddChild(item, false);
				
			// Matches the full CharID with Equals, unlike RejectSameTypeChar, which compares only
			// the type.
			int i = System.Array.FindIndex(currentDeck.member, (CharID id) => status.charID.Equals(id));
			if (i >= 0) {
				SetMember(i, item);
			}
		}
		
		memberGrid.Reposition();
		
		// Each of pairs 0 to 2 is refreshed once after all placements, which also sets the total
		// cost.
		UpdatePartyStatus(0);
		UpdatePartyStatus(1);
		UpdatePartyStatus(2);
		
		int savedPartyCount = SaveData.savedPartyCount;
		for (int i=0; i<savedPartyCount; i++) {
			DeckData data = SaveData.GetSavedParty(i);
			PartySavedItem item = NGUITools.AddChild(savedPartyList.gameObject, savedPartyPrefab).GetComponent<PartySavedItem>();
			item.Setup(this, data);
		}
		
		savedPartyList.Reposition();
	}
	
	/// <summary>
	/// Detaches the detail texture and unloads unreferenced resources when the menu is destroyed.
	/// </summary>
	void OnDestroy()
	{
		detailPanel.mainTexture = null;
		Resources.UnloadUnusedAssets();
	}
}
