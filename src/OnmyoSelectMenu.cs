/*
 * Lets the player build a yin/yan orb from unlocked entries and store it in save slots. Start
 * gives each saved slot the savedItems entry with the same index and spawns one OnmyoItemButton
 * per unlocked yin and yan entry. Those buttons call SetSelectedYin and SetSelectedYan, which
 * update the description and the highlight. SaveCurrent writes the current pair to an empty slot.
 * Picking a saved entry loads its pair and marks that slot as the last selected. Back saves before
 * leaving.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

public class OnmyoSelectMenu : MonoBehaviour
{
	public OnmyoDB onmyoDB;

	public UILabel yinDesc;
	public UIGrid yinGrid;
	public UILabel yanDesc;
	public UIGrid yanGrid;
	public GameObject savedList;
	public AudioClip selectSE;

	public GameObject onmyoYinItemPrefab;
	public GameObject onmyoYanItemPrefab;
	public OnmyoSelectButton[] savedItems;

	/// <summary>
	/// The current choices as database indices. A negative value means nothing is chosen on that
	/// side.
	/// </summary>
	public int selectedYin;
	public int selectedYan;

	List<OnmyoItemButton> yinButtons;
	List<OnmyoItemButton> yanButtons;


	public void SaveCurrent()
	{
		// Saving needs both halves, refuses a pair equal to any stored slot, and needs an empty
		// slot. Each failure shows a dialog and writes nothing.
		if (selectedYin < 0 || selectedYan < 0)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog(
				"選択不足",
				"陰陽玉を保存するには、陰と陽の\n" +
				"両方を選択する必要があります。");
			return;
		}

		var onmyoDamas = Enumerable.Range(0, SaveData.OnmyoDamaCount).Select((slot) => SaveData.GetOnmyoDama(slot));
		foreach (var onmyoDama in onmyoDamas)
		{
			if (onmyoDama != null && onmyoDama.yin == selectedYin && onmyoDama.yan == selectedYan)
			{
				SoundManager.NoticeSE();
				SystemMenu.ShowDialog(
					"お知らせ",
					"既に同じ組み合わせの陰陽玉が\n" +
					"保存されています。");
				return;
			}
		}
		int emptySlot = SaveData.SearchEmptyOnmyoSlot();
		if (emptySlot < 0)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog(
				"残念！",
				"これ以上陰陽玉を保存できません。");
			return;
		}

		// The save is written at once. The slot's entry is then shown with the same pick callback
		// that Start gives existing slots.
		var newOnmyoDama = new OnmyoDama(selectedYin, selectedYan);
		SaveData.SetOnmyoDama(emptySlot, newOnmyoDama);
		SaveData.Save();
		savedItems[emptySlot].gameObject.SetActive(true);
		savedItems[emptySlot].Setup(newOnmyoDama, emptySlot, item =>
		{
			SelectOnmyo(item.onmyoDama.yin, item.onmyoDama.yan);
			SaveData.lastSelectedOnmyoSlot = item.index;
			savedList.SetActive(false);
		});
		SoundManager.SelectSE();
		// Slot numbers are shown 1-based, so slot 0 reads as number 1.
		SystemMenu.Notify("陰陽玉を" + (emptySlot + 1) + "番に保存しました");
	}

	public void OpenSavedList()
	{
		SoundManager.DecideSE();
		savedList.SetActive(true);
	}

	public void CloseSavedList()
	{
		SoundManager.CancelSE();
		savedList.SetActive(false);
	}

	public void DeleteOnmyoDama(int onmyoSlot)
	{
		SoundManager.CancelSE();
		// Storing null empties the slot and saves at once, and its list entry is hidden.
		SaveData.SetOnmyoDama(onmyoSlot, null);
		SaveData.Save();
		savedItems[onmyoSlot].gameObject.SetActive(false);
	}

	void SaveAndGotoPrev()
	{
		SaveData.Save();
		StageDB.GotoPreviousScene();
	}

	public void Back()
	{
		// The warning is only for a negative last slot; if the player agrees, the data is saved
		// before going back, as on the normal path.
		if (SaveData.lastSelectedOnmyoSlot < 0)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowYesNoDialog(
				"注意！",
				"陰陽玉が１つも保存されていません。\n" +
				"ここで保存した陰陽玉の組み合わせしか\n" +
				"バトルで使うことが出来ません。",
				"かまわない",
				SaveAndGotoPrev,
				"それは困る");
			return;
		}
		SoundManager.CancelSE();
		SaveData.Save();
		StageDB.GotoPreviousScene();
	}

	public void SetSelectedYin(int index)
	{
		// A negative index clears the text. Only the button whose database index matches is
		// highlighted, so an index without a button leaves none lit.
		this.selectedYin = index;
		if (index < 0)
		{
			this.yinDesc.text = string.Empty;
		}
		else
		{
			this.yinDesc.text = onmyoDB.dbYin[index].simpleText;
		}
		// ハイライト
		foreach (var item in yinButtons)
		{
			if (item.index != index)
			{
				item.selected.SetActive(false);
			}
			else
			{
				item.selected.SetActive(true);
			}
		}
	}

	public void SetSelectedYan(int index)
	{
		// Same rules as SetSelectedYin, applied to the yan side.
		this.selectedYan = index;
		if (index < 0)
		{
			this.yanDesc.text = string.Empty;
		}
		else
		{
			this.yanDesc.text = onmyoDB.dbYan[index].simpleText;
		}
		// ハイライト
		foreach (var item in yanButtons)
		{
			if (item.index != index)
			{
				item.selected.SetActive(false);
			}
			else
			{
				item.selected.SetActive(true);
			}
		}
	}

	void SelectOnmyo(int yin, int yan)
	{
		SoundManager.PlaySE(selectSE);
		// Negative halves are skipped, so that side keeps its current choice.
		if (yin >= 0)
			SetSelectedYin(yin);
		if (yan >= 0)
			SetSelectedYan(yan);
	}

	void Start()
	{
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);
		SystemMenu.SetNotificationBaseLine(-360);
		for (int slot = 0; slot < SaveData.OnmyoDamaCount; slot++)
		{
			var onmyoDama = SaveData.GetOnmyoDama(slot);
			if (onmyoDama != null)
			{
				savedItems[slot].Setup(onmyoDama, slot, item =>
				{
					SelectOnmyo(item.onmyoDama.yin, item.onmyoDama.yan);
					SaveData.lastSelectedOnmyoSlot = item.index;
					savedList.SetActive(false);
				});
			}
			else
			{
				savedItems[slot].gameObject.SetActive(false);
			}
		}
		// Only unlocked entries get buttons, so a button's list position can differ from its
		// database index. Each grid is repositioned after all of its buttons are added.
		yinButtons = new List<OnmyoItemButton>(onmyoDB.dbYin.Length);
		for (int i = 0; i < onmyoDB.dbYin.Length; i++)
		{
			if (!SaveData.IsOnmyoDamaUnlocked(OnmyoDama.Type.yin, i))
			{
				continue;
			}
			var item = NGUITools.AddChild(yinGrid.gameObject, onmyoYinItemPrefab).GetComponent<OnmyoItemButton>();
			item.Setup(this, i);
			yinButtons.Add(item);
		}
		yinGrid.Reposition();
		yanButtons = new List<OnmyoItemButton>(onmyoDB.dbYan.Length);
		for (int i = 0; i < onmyoDB.dbYan.Length; i++)
		{
			if (!SaveData.IsOnmyoDamaUnlocked(OnmyoDama.Type.yan, i))
			{
				continue;
			}
			var item = NGUITools.AddChild(yanGrid.gameObject, onmyoYanItemPrefab).GetComponent<OnmyoItemButton>();
			item.Setup(this, i);
			yanButtons.Add(item);
		}
		yanGrid.Reposition();
	}
}
