/*
 * Shows one saved party as a row: Setup copies each member's face, name, rank stars and speca name
 * into per-member widget arrays, clicking the row hands the deck to PartyMenu.LoadDeck, and Delete
 * removes it from save data and from the list.
 */
using UnityEngine;

public class PartySavedItem : MonoBehaviour
{
	public UILabel partyName;
	public UITexture[] faceIcon;
	public UILabel[] charName;
	public GameObject[] stars;
	public UILabel[] specaName;
	
	private PartyMenu menu;
	private DeckData data;
	
	public void Setup(PartyMenu menu, DeckData data)
	{
		this.menu = menu;
		this.data = data;
		
		partyName.text = data.name;
		for (int i=0; i<data.member.Length; i++) {
			CharStatus status = menu.battleData.charDB.GetCharStatus(data.member[i]);
			faceIcon[i].mainTexture = status.faceIcon;
			// The width is read before the text changes, so AdjustLabelWidth fits against the
			// prefab's width.
			int charNameWidth = charName[i].width;
			charName[i].text = status.charName;
			UTG.Utils.AdjustLabelWidth(charName[i], charNameWidth);
			if (status.charID.rank > 0) {
				// Stars are laid out three per member, so rank r of member i enables index
				// i*3+r-1; e.g. member 2 with rank 3 uses stars[8], and rank 0 enables none.
				stars[i*3+(status.charID.rank-1)].SetActive(true);
			}
			int specaNameWidth = specaName[i].width;
			string sName = status.specaPrefab.specaName;
			specaName[i].text = sName;
			specaName[i].transform.localPosition =
				(sName[sName.Length-1] == '」') ? Vector3.right*4f : Vector3.zero;
			UTG.Utils.AdjustLabelWidth(specaName[i], specaNameWidth);
		}
	}
	
	public void Delete()
	{
		SoundManager.CancelSE();
		
		SaveData.DeleteSavedParty(data);
		SaveData.Save();
		
		menu.savedPartyList.RemoveChild(transform);
		Destroy(gameObject);
	}
	
	void OnClick()
	{
		menu.LoadDeck(data);
	}
}
