/*
 * Drop target for a party position: a dropped panel goes to slotID, and a negative slotID removes
 * it from the party with the cancel sound.
 */
using UnityEngine;

public class PartyMemberSlot : MonoBehaviour {
	public PartyMenu menu;
	public int slotID = -1;

	void OnDrop(GameObject other) {
		var panel = other.GetComponent<PartyMemberPanel>();
		if(panel) {
			if(0 <= slotID) {
				SoundManager.PlaySE(menu.slotSE);
			} else {
				SoundManager.CancelSE();
				menu.memberStatusPanel.gameObject.SetActive(false);
			}
			menu.SetMember(slotID, panel);
		}
	}
}
