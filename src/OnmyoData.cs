/*
 * Serializable onmyo data: an entry whose description text takes two numeric parameters, a
 * yin/yang pair of integers, and constants for the two sides.
 */
using UnityEngine;
using System;

[Serializable]
public class OnmyoData {
    public string name;

	[TextArea(1, 1)]
	public string desc;

	[OnmyoEffects]
	public string effect;
	public int param1;
	public int param2;
	public GameObject fxPrefab;

	public string simpleText {
		// The "[p1]" and "[p2]" placeholders are filled in, so "ATK +[p1]" with param1 5 becomes
		// "ATK +5".
		get { return desc.Replace("[p1]", param1.ToString()).Replace("[p2]", param2.ToString()); }
	}

	public string descriptionText {
		// In addition, each "。" becomes a line break and trailing breaks are removed, so "A。B。"
		// becomes "A\nB".
		get { return desc.Replace("[p1]", param1.ToString()).Replace("[p2]", param2.ToString()).Replace("。", "\n").TrimEnd('\n'); }
	}
}

[Serializable]
public class OnmyoDama {
	public int yin;
	public int yan;

	public OnmyoDama(int yin, int yan) {
		this.yin = yin;
		this.yan = yan;
	}

	/// <summary>
	/// The copy is separate, so a later Apply on either copy leaves the other unchanged.
	/// </summary>
	public OnmyoDama Clone() {
		return new OnmyoDama(this.yin, this.yan);
	}

	public void Apply(OnmyoDama src) {
		this.yin = src.yin;
		this.yan = src.yan;
	}

	/// <summary>
	/// 陰と陽の番号 (SaveData.IsOnmyoDamaUnlocked の yinYan)
	/// </summary>
	public static class Type {
		public const int yin = 0;
		public const int yan = 1;
	}

	[Serializable]
	public class Settings {
		public int YIN = -1;
		public int YAN = -1;
	}
}
