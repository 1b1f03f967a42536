/*
 * Shows one yin/yan pair by name and runs a stored callback when Select is called. The 2-argument
 * Setup keeps any earlier callback. Disable drops the callback and turns the button off. The
 * 1-argument Setup is a reveal view that can hide the button.
 */
using UnityEngine;

[RequireComponent (typeof(UIButton))]
public class OnmyoSelectButton : MonoBehaviour
{
	public BattleData battleData;
	public UILabel yinLabel;
	public UILabel yanLabel;
	public AudioClip hoverSE;
	public UIButton button;

	public int index { get; private set; }
	public OnmyoDama onmyoDama { get; private set; }
	event System.Action<OnmyoSelectButton> onClick;

	public void Setup(OnmyoDama onmyoDama, int index)
	{
		Setup(onmyoDama, index, null);
	}

	public void Setup(OnmyoDama onmyoDama, int index, System.Action<OnmyoSelectButton> onClick)
	{
		yinLabel.text = battleData.onmyoDB.dbYin[onmyoDama.yin].name;
		yanLabel.text = battleData.onmyoDB.dbYan[onmyoDama.yan].name;
		this.onmyoDama = onmyoDama;
		this.index = index;
		// A null callback leaves the earlier one in place, so later refreshes keep the click
		// behavior.
		if (onClick != null)
		{
			this.onClick = onClick;
		}
	}

	public void Setup(OnmyoDama onmyoDama)
	{
		hoverSE = null;
		if (onmyoDama == null) {
			yinLabel.text = "？？？";
			yanLabel.text = "？？？";
		}
		else if (onmyoDama.yin < 0 || onmyoDama.yan < 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// A valid pair is shown with the yin name masked and only the yan name visible.
			yinLabel.text = "？？？";
			yanLabel.text = battleData.onmyoDB.dbYan[onmyoDama.yan].name;
		}
	}

	public void Select()
	{
		if (onClick != null)
		{
			onClick.Invoke(this);
		}
	}

	public void Disable()
	{
		this.onClick = null;
		this.button.isEnabled = false;
	}

	void OnHover(bool over)
	{
		// Unity's object test: a null or destroyed clip plays nothing.
		if (over && hoverSE)
		{
			SoundManager.PlaySE(hoverSE);
		}
	}
}
