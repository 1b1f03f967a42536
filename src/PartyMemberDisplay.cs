/*
 * Shows one party member's face, rank star, name and speca name, fitting both labels to the widths
 * captured in Awake. The second Setup fills the same view from plain values, with no star.
 */
using UnityEngine;
using JALDADOR;

public class PartyMemberDisplay : MonoBehaviour
{
	public UITexture faceIcon;
	public UILabel charName;
	public GameObject[] stars;
	public UILabel specaName;

	int defaultCharNameWidth;
	int defaultSpecaNameWidth;

	void Awake()
	{
		// The widths are captured before any text is set, so repeated Setup calls always fit to
		// the original size.
		defaultCharNameWidth = charName.width;
		defaultSpecaNameWidth = specaName.width;
	}

	public void Setup(CharStatus status)
	{
		faceIcon.mainTexture = status.faceIcon;
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(false);
		}
		// At most one star is lit: rank 3 lights stars[2], and rank 0 or less leaves all stars
		// off.
		if (status.charID.rank > 0)
		{
			int starIndex = status.charID.rank - 1;
			stars[starIndex].SetActive(true);
		}

		charName.text = status.charName;
		Utils.AdjustLabelWidth(charName, defaultCharNameWidth);

		if (status.specaPrefab)
		{
			string specaNameStr = status.specaPrefab.specaName;
			specaName.text = specaNameStr;
			// Names ending in '」' are shifted 4 units to the right.
			specaName.transform.localPosition = (specaNameStr[specaNameStr.Length - 1] == '」') ? Vector3.right * 4 : Vector3.zero;
		}
		else
		{
			specaName.text = "なし";
			specaName.transform.localPosition = Vector3.zero;
		}
		Utils.AdjustLabelWidth(specaName, defaultSpecaNameWidth);
	}

	public void Setup(Texture2D icon, string charNameStr, string specaNameStr)
	{
		faceIcon.mainTexture = icon;
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(false);
		}

		charName.text = charNameStr;
		Utils.AdjustLabelWidth(charName, defaultCharNameWidth);

		specaName.text = specaNameStr;
		specaName.transform.localPosition = Vector3.zero;
		Utils.AdjustLabelWidth(specaName, defaultSpecaNameWidth);
	}
}
