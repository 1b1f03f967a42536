/*
 * Shows one character in two layouts, a full panel for party slots and a compact list row,
 * switched by Shrink and Expand, which also resize rootWidget. A slotID below zero marks a panel
 * outside the party. NGUI click and drag events pass through to PartyMenu to select, show detail,
 * assign, remove or swap members.
 */
using UnityEngine;

public class PartyMemberPanel : MonoBehaviour {
	public UIWidget rootWidget;

	public UIWidget memberPanleRoot;
	public UITexture faceIcon;
	public UILabel charName;
	public GameObject[] stars;
	public UILabel specaName;

	public UIWidget listItemRoot;
	public UILabel listCostLabel;
	public UILabel listStatLabel;
	public UILabel listCharName;
	public GameObject[] listStars;

	PartyMenu menu;

	public CharStatus status { get; private set; }
	public int slotID = -1;

	public void Setup(PartyMenu menu, int slotID, CharStatus status) {
		this.menu = menu;
		this.slotID = slotID;
		this.status = status;

		faceIcon.mainTexture = status.faceIcon;
		// rank is 1-based: rank 3 turns on stars[2], and rank 0 or below shows no star.
		if(0 < status.charID.rank) {
			var index = status.charID.rank - 1;
			stars[index].SetActive(true);
			listStars[index].SetActive(true);
		}

		// Each width is read before the text changes, so AdjustLabelWidth fits the new text to the
		// original width.
		var width = charName.width;
		charName.text = status.charName;
		UTG.Utils.AdjustLabelWidth(charName, width);

		listCostLabel.text = status.cost.ToString();
		listStatLabel.text = status.HP.ToString();
		UTG.Utils.AdjustLabelWidth(listStatLabel, 38f);
		width = listCharName.width;
		listCharName.text = status.charName;
		UTG.Utils.AdjustLabelWidth(listCharName, width);

		if(status.specaPrefab) {
			width = specaName.width;
			var name = status.specaPrefab.specaName;
			specaName.text = name;
			// Names ending in a closing corner bracket move 4 units to the right.
			specaName.transform.localPosition =
				name[name.Length - 1] == '」' ? Vector3.right * 4 : Vector3.zero;
			UTG.Utils.AdjustLabelWidth(specaName, width);
		} else {
			width = specaName.width;
			specaName.text = "なし";
			specaName.transform.localPosition = Vector3.zero;
			UTG.Utils.AdjustLabelWidth(specaName, width);
		}

		if(slotID < 0) {
			Shrink();
		}
	}

	public void Shrink() {
		memberPanleRoot.gameObject.SetActive(false);
		listItemRoot.gameObject.SetActive(true);
		rootWidget.width = listItemRoot.width;
		rootWidget.height = listItemRoot.height;
	}

	public void Expand() {
		memberPanleRoot.gameObject.SetActive(true);
		listItemRoot.gameObject.SetActive(false);
		rootWidget.width = memberPanleRoot.width;
		rootWidget.height = memberPanleRoot.height;
	}

	void OnClick() {
		// In NGUI, touch ID -1 is the left mouse button and -2 the right; a right click takes a
		// slotted panel out of the party.
		if(UICamera.currentTouchID == -1) {
			menu.SelectMember(this);
		} else if(UICamera.currentTouchID == -2 && 0 <= slotID) {
			SoundManager.CancelSE();
			menu.SetMember(-1, this);
			menu.memberStatusPanel.gameObject.SetActive(false);
		}
	}

	void OnDoubleClick() {
		if(UICamera.currentTouchID == -1) {
			menu.ShowDetail(status);
		}
	}

	/// <summary>
	/// outsideMemberSlot's collider is on only during a drag, so it can take a drop that removes a
	/// member.
	/// </summary>
	void OnDragStart() {
		if(slotID < 0) {
			Expand();
		}
		menu.SelectMember(this);
		menu.outsideMemberSlot.collider2D.enabled = true;
	}

	void OnDragOver(GameObject other) {
	}

	void OnDragOut(GameObject other) {

	}

	void OnDragEnd() {
		Shrink();
		menu.outsideMemberSlot.collider2D.enabled = false;
	}

	/// <summary>
	/// Dropping a panel onto a slotted panel swaps the two; dropping it onto a list panel takes the
	/// dropped panel out of the party.
	/// </summary>
	void OnDrop(GameObject other) {
		var panel = other.GetComponent<PartyMemberPanel>();
		if(panel) {
			if(0 <= slotID) {
				SoundManager.PlaySE(menu.slotSE);
				menu.SwapMember(this, panel);
			} else {
				SoundManager.CancelSE();
				menu.SetMember(-1, panel);
				menu.memberStatusPanel.gameObject.SetActive(false);
			}
		}
	}
}
