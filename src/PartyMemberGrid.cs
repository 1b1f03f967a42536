/*
 * Keeps party member panels as children of an NGUI grid and puts them in order each time
 * Reposition runs. The three ChangeSortMethod handlers set the active sort key and then call
 * Reposition. The stat key is stored separately, so the stat button goes back to the last stat
 * chosen, and each panel's list label shows that stat.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PartyMemberGrid : UIGrid, IComparer<Transform> {
	/// <summary>
	/// ChangeSortMethodStat moves from ByHP to BySPD by incrementing, so these five values must
	/// stay contiguous and last.
	/// </summary>
	enum SortMethod {
		BySeriese,
		ByName,
		ByCost,
		ByHP,
		ByATK,
		ByINT,
		ByRNG,
		BySPD
	}

	public UILabel sortStatLabel;

	SortMethod statusSortMethod = SortMethod.ByHP;
	/// <summary>
	/// Starts as BySeriese, the enum's zero value.
	/// </summary>
	SortMethod currentSortMethod;
	/// <summary>
	/// Only read for ByCost; it resets to ascending whenever cost sorting is picked after another
	/// key.
	/// </summary>
	bool sortDescending;

	public void AddChild(PartyMemberPanel panel, bool reposition) {
		UpdateStatDisp(panel);
		panel.transform.SetParent(transform, false);
		NGUITools.MarkParentAsChanged(panel.gameObject);
		if(reposition) {
			Reposition();
		}
	}

	public void RemoveChild(PartyMemberPanel panel) {
		RemoveChild(panel.transform);
	}

	/// <summary>
	/// Returns null when no child panel has the given ID.
	/// </summary>
	public PartyMemberPanel FindChild(CharID charID) {
		return GetChildList()
		.Select(t => t.GetComponent<PartyMemberPanel>())
		.Where(p => p.status.charID.Equals(charID))
		.FirstOrDefault();
	}

	/// <summary>
	/// The second OrderBy replaces the first ordering, but LINQ's OrderBy is stable, so panels that
	/// compare equal keep their top-to-bottom order.
	/// </summary>
	protected override void Sort(List<Transform> list) {
		var array = list
			.OrderByDescending(t => t.localPosition.y)
			.OrderBy(t => t, this)
			.ToArray();
		list.Clear();
		list.AddRange(array);
	}

	/// <summary>
	/// Series and name sort ascending, every stat sorts descending, and cost follows
	/// sortDescending. For example, with HP 120 and 80 the result is 80 - 120 = -40, so the 120
	/// panel comes first.
	/// </summary>
	public int Compare(Transform x, Transform y) {
		var ax = x.GetComponent<PartyMemberPanel>();
		var ay = y.GetComponent<PartyMemberPanel>();
		switch(currentSortMethod) {
			case SortMethod.BySeriese:
				// Within the same type, lower rank comes first; otherwise lower type comes first.
				if(ax.status.charID.type == ay.status.charID.type) {
					return ax.status.charID.rank - ay.status.charID.rank;
				} else {
					return ax.status.charID.type - ay.status.charID.type;
				}
			case SortMethod.ByName:
				return ax.status.charRuby.CompareTo(ay.status.charRuby);
			case SortMethod.ByCost:
				if(sortDescending) {
					return ay.status.cost - ax.status.cost;
				} else {
					return ax.status.cost - ay.status.cost;
				}
			case SortMethod.ByHP:
				return ay.status.HP - ax.status.HP;
			case SortMethod.ByATK:
				return ay.status.ATK - ax.status.ATK;
			case SortMethod.ByINT:
				return ay.status.INT - ax.status.INT;
			case SortMethod.ByRNG:
				return ay.status.RNG - ax.status.RNG;
			case SortMethod.BySPD:
				return ay.status.SPD - ax.status.SPD;
		}
		return 0;
	}

	public void ChangeSortMethodCost() {
		SoundManager.SelectSE();
		if(currentSortMethod != SortMethod.ByCost) {
			currentSortMethod = SortMethod.ByCost;
			sortDescending = false;
		} else {
			sortDescending = !sortDescending;
		}
		Reposition();
	}

	public void ChangeSortMethodStat() {
		SoundManager.SelectSE();
		// The first press after another key restores the remembered stat. Later presses advance
		// it, for example from ByATK to ByINT, and BySPD wraps around to ByHP.
		if(currentSortMethod != statusSortMethod) {
			currentSortMethod = statusSortMethod;
		} else if(currentSortMethod < SortMethod.BySPD) {
			currentSortMethod++;
			statusSortMethod = currentSortMethod;
		} else {
			currentSortMethod = statusSortMethod = SortMethod.ByHP;
		}
		switch(statusSortMethod) {
			case SortMethod.ByHP:
				sortStatLabel.text = "ＨＰ";
				break;
			case SortMethod.ByATK:
				sortStatLabel.text = "攻撃";
				break;
			case SortMethod.ByINT:
				sortStatLabel.text = "知力";
				break;
			case SortMethod.ByRNG:
				sortStatLabel.text = "射程";
				break;
			case SortMethod.BySPD:
				sortStatLabel.text = "速度";
				break;
		}
		foreach(var t in GetChildList()) {
			UpdateStatDisp(t.GetComponent<PartyMemberPanel>());
		}
		Reposition();
	}

	void UpdateStatDisp(PartyMemberPanel panel) {
		// Keys that are not stats leave the label as it is.
		switch(statusSortMethod) {
			case SortMethod.ByHP:
				panel.listStatLabel.text = panel.status.HP.ToString();
				break;
			case SortMethod.ByATK:
				panel.listStatLabel.text = panel.status.ATK.ToString();
				break;
			case SortMethod.ByINT:
				panel.listStatLabel.text = panel.status.INT.ToString();
				break;
			case SortMethod.ByRNG:
				panel.listStatLabel.text = panel.status.RNG.ToString();
				break;
			case SortMethod.BySPD:
				panel.listStatLabel.text = panel.status.SPD.ToString();
				break;
		}
	}

	public void ChangeSortMethodName() {
		SoundManager.SelectSE();
		// Toggles between series and name; from any other key it goes to series.
		if(currentSortMethod == SortMethod.BySeriese) {
			currentSortMethod = SortMethod.ByName;
		} else {
			currentSortMethod = SortMethod.BySeriese;
		}
		Reposition();
	}
}
