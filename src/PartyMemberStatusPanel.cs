/*
 * Fills the stat labels and skill icons for one actor's status; a null status blanks the stats and
 * shows a cost of 0.
 */
using UnityEngine;

public class PartyMemberStatusPanel : MonoBehaviour {
	public SkillDB skillDB;

	public UILabel HP;
	public UILabel ATK;
	public UILabel INT;
	public UILabel RNG;
	public UILabel SPD;
	public UILabel COST;
	public UITexture[] skillIcon;

	public void Setup(BattleActor.Status status, bool bigSkillIcon) {
		foreach(var t in skillIcon) {
			t.gameObject.SetActive(false);
		}
		if(status == null) {
			HP.text = string.Empty;
			ATK.text = string.Empty;
			INT.text = string.Empty;
			RNG.text = string.Empty;
			SPD.text = string.Empty;
			COST.text = "0";
			return;
		}
		HP.text = status.MaxHP.ToString();
		ATK.text = status.ATK.ToString();
		INT.text = status.INT.ToString();
		RNG.text = status.RNG.ToString();
		SPD.text = status.SPD.ToString();
		COST.text = status.COST.ToString();
		// Icons fill slots in SkillType order and skip skills below level 1, so skillIcon needs an
		// entry for each skill shown. Large icons ignore level; small ones use icon 2 from level 2
		// up.
		var icnt = 0;
		foreach(SkillType t in System.Enum.GetValues(typeof(SkillType))) {
			var lv = status.GetBaseSkillLevel(t);
			if(lv < 1) continue;
			var icon = skillIcon[icnt];
			if(bigSkillIcon) {
				icon.mainTexture = skillDB[t].largeIcon;
			} else {
				if(lv == 1) {
					icon.mainTexture = skillDB[t].smallIcon1;
				} else {
					icon.mainTexture = skillDB[t].smallIcon2;
				}
			}
			icon.gameObject.SetActive(true);
			++icnt;
		}
	}
}
