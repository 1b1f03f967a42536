/*
 * Carries one character's data: identity, display text, cost and base stats filled from JSON, plus
 * spell card prefabs and face icon set on the prefab. The copy constructor duplicates a status so
 * it can be changed separately.
 */
using UnityEngine;
using System;

[Serializable]
public class CharStatus {
	/********************/
	// (仮)ゲームルール外ランダム編成とかによる特定キャラ除外関係

	public bool disabled;

	/***************/
	// Json側で生成

	/// <summary>キャラを識別する固有値</summary>
	public CharID charID;

	/// <summary>アセット名の識別に使う</summary>
	public string assetName = string.Empty;

	/// <summary>表示名</summary>
	public string charName = string.Empty;

	public string rankedName {
		// One star per rank: rank 3 gives the name followed by ★★★; a negative rank makes the
		// string constructor throw.
		get { return charName + new string ('★', charID.rank); }
	}

	/// <summary>表示名のふりがな</summary>
	public string charRuby = string.Empty;

	/// <summary>詳細画面のフレーバーテキスト</summary>
	public string detailFlavorText = string.Empty;

	public int cost;

	/// <summary>パーティのHP値</summary>
	public int HP;

	public int ATK;

	public int INT;

	public int RNG;

	/// <summary>フィールドでの移動速度倍率</summary>
	public int SPD;
	public int skill;


	/********/
	// その他

	public string detailTexturePath { get { return "CharDetail/shousai_" + assetName; } }

	/*************/
	// じぇねれ１
	public CharStatus ()
	{
		// Starts with a default CharID so rankedName and ID lookups have an id to read.
		charID = new CharID ();
	}
	public CharStatus (CharStatus src)
	{
		// charID is cloned so the copy gets its own id, while specaPrefab and faceIcon stay shared
		// references.
		charID = src.charID.Clone ();
		disabled = src.disabled;
		assetName = src.assetName;
		charName = src.charName;
		charRuby = src.charRuby;
		cost = src.cost;
		HP = src.HP;
		ATK = src.ATK;
		INT = src.INT;
		RNG = src.RNG;
		SPD = src.SPD;
		skill = src.skill;
		specaPrefab = src.specaPrefab;
		faceIcon = src.faceIcon;
	}
	/************/
	// Prefab側で生成

	/// <summary>戦闘中使用するスペカ</summary>
	public SpecaBehaviour specaPrefab;
	public SpecaBehaviour specaPrefabAlt;
	/// <summary>辞書の顔絵Icon</summary>
	public Texture2D faceIcon;
}
