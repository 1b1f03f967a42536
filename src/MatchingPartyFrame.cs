/*
 * Fills one party frame for a leader and fellow pair: faces, names fitted to a fixed width, the
 * pair's combined ATK and INT from BattleActor.Status, and an icon for each skill the pair has at
 * base level 1 or higher.
 */
using UnityEngine;

public class MatchingPartyFrame : MonoBehaviour
{
	const float defaultNameWidth = 156;
	public SkillDB skillDB;
	public UITexture[] facePanel;
	public UILabel[] charName;
	public UILabel atkLabel;
	public UILabel intLabel;
	public UITexture[] skillIcon;
	public UITweener tweener;

	public void Setup(CharStatus leaderStatus, CharStatus fellowStatus)
	{
		// A null status on either side hides the whole frame.
		if (leaderStatus == null || fellowStatus == null)
		{
			gameObject.SetActive(false);
			return;
		}
		facePanel[0].mainTexture = leaderStatus.faceIcon;
		facePanel[1].mainTexture = fellowStatus.faceIcon;
		charName[0].text = leaderStatus.charName;
		charName[1].text = fellowStatus.charName;

		JALDADOR.Utils.AdjustLabelWidth(charName[0], defaultNameWidth);
		JALDADOR.Utils.AdjustLabelWidth(charName[1], defaultNameWidth);

		BattleActor.Status stat = new BattleActor.Status(leaderStatus, fellowStatus);
		atkLabel.text = stat.ATK.ToString();
		intLabel.text = stat.INT.ToString();

		// Icons fill skillIcon from index 0 in SkillType order, skipping skills at level 0. Level
		// 1 uses smallIcon1 and higher levels use smallIcon2. This method only turns icons on and
		// never hides one.
		int i = 0;
		foreach (SkillType skill in System.Enum.GetValues(typeof(SkillType)))
		{
			int level = stat.GetBaseSkillLevel(skill);
			if (level < 1)
			{
				continue;
			}
			UITexture tex = skillIcon[i];
			if (level == 1)
			{
				tex.mainTexture = skillDB[skill].smallIcon1;
			}
			else
			{
				tex.mainTexture = skillDB[skill].smallIcon2;
			}
			tex.gameObject.SetActive(true);
			i++;
		}
	}
}
