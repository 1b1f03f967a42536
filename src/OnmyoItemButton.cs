/*
 * One entry in the orb-building menu, standing for the yin or yan database entry at index, with
 * the side chosen by the yin flag. A click asks the OnmyoSelectMenu to select the entry. Hovering
 * previews its description, and leaving restores the selected entry's text. Setup must run before
 * any click or hover, because both use menu.
 */
using UnityEngine;

public class OnmyoItemButton : MonoBehaviour
{
	public UISprite baseSprite;
	public GameObject selected;
	public UILabel label;
	public AudioClip hoverSE;
	public bool yin;

	public int index { get; private set; }
	OnmyoSelectMenu menu;

	public void Setup(OnmyoSelectMenu menu, int index)
	{
		this.menu = menu;
		this.index = index;
		this.selected.SetActive(false);
		if (yin)
		{
			this.label.text = menu.onmyoDB.dbYin[index].name;
		}
		else
		{
			this.label.text = menu.onmyoDB.dbYan[index].name;
		}
	}

	void OnClick()
	{
		if (yin)
		{
			// Clicking the entry that is already selected does nothing, not even a sound.
			if (menu.selectedYin == index)
			{
				return;
			}
			SoundManager.PlaySE(menu.selectSE);
			menu.SetSelectedYin(index);
		}
		else
		{
			if (menu.selectedYan == index)
			{
				return;
			}
			SoundManager.PlaySE(menu.selectSE);
			menu.SetSelectedYan(index);
		}
	}

	void OnHover(bool over)
	{
		if (over)
		{
			if (yin)
			{
				baseSprite.spriteName = "menu onmyo yin item h";
				// Hovering the selected entry changes only the sprite, because its text is already
				// shown.
				if (menu.selectedYin == index)
				{
					return;
				}
				SoundManager.PlaySE(hoverSE);
				menu.yinDesc.text = menu.onmyoDB.dbYin[index].simpleText;
			}
			else
			{
				baseSprite.spriteName = "menu onmyo yan item h";
				if (menu.selectedYan == index)
				{
					return;
				}
				SoundManager.PlaySE(hoverSE);
				menu.yanDesc.text = menu.onmyoDB.dbYan[index].simpleText;
			}
		}
		else
		{
			if (yin)
			{
				baseSprite.spriteName = "menu onmyo yin item n";
				// On leave, the text goes back to empty if nothing is selected, or to the selected
				// entry's text otherwise. Leaving the selected entry itself changes nothing.
				if (menu.selectedYin < 0)
				{
					menu.yinDesc.text = string.Empty;
				}
				else if (menu.selectedYin != index)
				{
					menu.yinDesc.text = menu.onmyoDB.dbYin[menu.selectedYin].simpleText;
				}
			}
			else if (!yin)
			{
				baseSprite.spriteName = "menu onmyo yan item n";
				if (menu.selectedYan < 0)
				{
					menu.yanDesc.text = string.Empty;
				}
				else if (menu.selectedYan != index)
				{
					menu.yanDesc.text = menu.onmyoDB.dbYan[menu.selectedYan].simpleText;
				}
			}
		}
	}
}
