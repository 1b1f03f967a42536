using System;
using UnityEngine;

/// <summary>
/// チャプターデータ (EventDB の1章分)
/// </summary>
[Serializable]
public class ChapterData
{
	/// <summary>戦場のシーン名</summary>
	[SceneName]
	public string sceneName;

	/// <summary>チャプター選択画面の説明文</summary>
	[TextArea(3, 5)]
	public string chapterDesc;

	/// <summary>チュートリアル番号 (0 はなし)</summary>
	public int tutorial;

	/// <summary>エクストラチャプター (シナリオクリアの判定に含めない)</summary>
	public bool isExtra;

	/// <summary>敵チーム (名前と6人)</summary>
	public DeckData enemy;

	/// <summary>イベントにだけ登場するキャラ</summary>
	public CharID[] eventChar = new CharID[]{};

	/// <summary>イベントのプロット</summary>
	public PlotData[] plots = new PlotData[]{};
}
