using UnityEngine;
using System;

/// <summary>
/// SkillDB の要素 (SkillType の順): スキルのアイコン
/// </summary>
[Serializable]
public class Skill {
	/// <summary>詳細画面のアイコン</summary>
	public Texture largeIcon;
	/// <summary>レベル1のアイコン</summary>
	public Texture smallIcon1;
	/// <summary>レベル2のアイコン</summary>
	public Texture smallIcon2;
}
