// The menus' scenes: party building, challenge mode, the onmyo editor, and matching (the way from a menu into a battle).
using System;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterMenus()
	{
		Scene("Onmyo", () => Add<OnmyoSelectMenu>(m => {
			var battleData = Asset<BattleData>("BattleData");
			m.onmyoDB = battleData.onmyoDB;
			m.onmyoYinItemPrefab = Asset<GameObject>("UI/OnmyoYinItem");
			m.onmyoYanItemPrefab = Asset<GameObject>("UI/OnmyoYanItem");
			m.selectedYin = -1;
			m.selectedYan = -1;
			m.savedList.SetActive(false);
			// The ten saved slots, "Slot1".."Slot10", each a button that picks its charm.
			m.savedItems = new OnmyoSelectButton[SaveData.OnmyoDamaCount];
			for (int i = 0; i < m.savedItems.Length; i++)
				m.savedItems[i] = OnmyoSlot("Slot" + (i + 1), m.savedList, battleData);
		}));
	}

	/// <summary>A saved-charm button: its click runs OnmyoSelectButton.Select, as the scene wires it.</summary>
	static OnmyoSelectButton OnmyoSlot(string name, GameObject parent, BattleData battleData)
	{
		var item = Make<OnmyoSelectButton>(name, parent, b => {
			b.battleData = battleData;
			b.button = b.GetComponent<UIButton>();
		});
		EventDelegate.Set(item.button.onClick, new EventDelegate(item.Select));
		return item;
	}

	/// <summary>An object under a parent holding T, its fields preset and then its other placeholders made, as the
	/// scene's hierarchy has it.</summary>
	static T Make<T>(string name, GameObject parent, Action<T> preset = null) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		var c = go.AddComponent<T>();
		if (preset != null)
			preset(c);
		Resources.Fill(c);
		return c;
	}
}
