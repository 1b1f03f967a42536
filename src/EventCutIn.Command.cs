/*
 * Runs a plot's commands one at a time as a coroutine, waiting for each text line or camera move
 * to finish before going on. The first field picks the command: a single field is narration, known
 * keywords place or move casts, focus the camera, unlock content or show coloured lines, and
 * anything else is taken as a speaker name followed by the line. Speak dims every cast except the
 * speaker, and Unlock writes save data and returns the announcement to show. EndPlot runs only
 * once every command has completed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

///<summary>
///イベント台詞表示シーケンス (プロットのコマンド実行)
///</summary>
public partial class EventCutIn
{
	//コマンド一覧 (param[0])。引数1つのコマンドはナレーション、該当しなければ台詞
	private const string CommandEnter = "登場";	//登場, キャラ名, 位置[, ランク]
	private const string CommandMove = "移動";	//移動, キャラ名, 位置[, 時間[, イージング]]
	private const string CommandCamera = "カメラ";	//カメラ, キャラ名 or 敵1～3/敵拠点1,2/敵本陣/自拠点1,2/自本陣
	private const string CommandUnlock = "解放";	//解放, チャプター, シナリオ番号, チャプター番号 / 解放, キャラ, キャラ名[, ランク] / 解放, 陰 or 陽, 陰陽玉名
	private const string CommandSpeca = "スペカ";	//スペカ, [キャラ名,] 文章
	private const string CommandBuff = "バフ";	//バフ, [キャラ名,] 文章
	private const string CommandDebuff = "デバフ";	//デバフ, [キャラ名,] 文章

	/// <summary>
	/// プロットのコマンドを順に実行し、終わったら終了処理
	/// </summary>
	private IEnumerator ExecuteCommand(PlotData plot)
	{
		foreach (var command in plot.commands)
		{
			var param = command.param;
			if (param == null || param.Length == 0)
			{
				// Null or empty commands are skipped without ending the plot.
				continue;
			}

			//ナレーション
			if (param.Length == 1)
			{
				// Checked before the keyword switch, so even a keyword standing alone is shown as
				// narration.
				yield return StartCoroutine(PlotText(null, param[0]));
				continue;
			}

			switch (param[0])
			{
				case CommandEnter:
					// Rank falls back to -1 when the fourth field is missing; the position field
					// must be a key of CastPos.
					CreateEventCast(param[1], param.Length > 3 ? int.Parse(param[3]) : -1, CastPos[param[2]]);
					break;
				case CommandMove:
					// Nothing is yielded here, so the next command starts while the cast is still
					// moving; a missing duration or easing falls back to 0.5 seconds and
					// easeOutQuart.
					casts[param[1]].MoveTo(
						CastPos[param[2]],
						param.Length > 3 ? float.Parse(param[3]) : 0.5f,
						param.Length > 4 ? param[4] : "easeOutQuart");
					break;
				case CommandCamera:
					// When the name resolves to no actor, the camera stays put and the plot
					// carries on.
					var actor = GetBattleActor(param[1]);
					if (actor != null)
					{
						yield return StartCoroutine(MoveCamera(actor.position));
					}
					break;
				case CommandUnlock:
					// A null result from an unknown unlock kind plays no sound and shows nothing.
					var unlockText = Unlock(param);
					if (unlockText != null)
					{
						SoundManager.PlaySE(EventManager.instance.unlockSE);
						yield return StartCoroutine(PlotText(null, unlockText, UnlockColor));
					}
					break;
				case CommandSpeca:
					yield return StartCoroutine(PlotColoredText(param, SpecaColor));
					break;
				case CommandBuff:
					SoundManager.PlaySE(EventManager.instance.goodSE);
					yield return StartCoroutine(PlotColoredText(param, BuffColor));
					break;
				case CommandDebuff:
					SoundManager.PlaySE(EventManager.instance.badSE);
					yield return StartCoroutine(PlotColoredText(param, DebuffColor));
					break;
				default:
					//台詞 (キャラ名, 文章[, 表示速度])
					var speakerName = Speak(param[0]);
					if (param.Length > 2)
					{
						yield return StartCoroutine(PlotText(speakerName, param[1], float.Parse(param[2])));
					}
					else
					{
						yield return StartCoroutine(PlotText(speakerName, param[1]));
					}
					break;
			}
		}

		// Reached only after every command's coroutine has finished.
		EndPlot();
	}

	//色つきの行 (コマンド, 文章 または コマンド, キャラ名, 文章)
	private IEnumerator PlotColoredText(string[] param, Color color)
	{
		// Three or more fields make the second one the speaker; with two, the line has no speaker,
		// so {バフ, text} shows the text in BuffColor.
		if (param.Length > 2)
		{
			return PlotText(Speak(param[1]), param[2], color);
		}
		return PlotText(null, param[1], color);
	}

	//話し手だけを明るくし、表示名(登場キャラなら正式名)を返す
	private string Speak(string charName)
	{
		EventCast speaker;
		// If charName is not a cast, speaker stays null and every cast turns gray.
		casts.TryGetValue(charName, out speaker);
		foreach (var cast in casts.Values)
		{
			// Each cast keeps its current alpha, so a fading cast stays faded; only the RGB
			// switches between white and gray.
			var tint = (cast == speaker) ? Color.white : Color.gray;
			tint.a = cast.paperdoll.color.a;
			cast.paperdoll.color = tint;
		}
		if (speaker != null && !string.IsNullOrEmpty(speaker.actualName))
		{
			return speaker.actualName;
		}
		return charName;
	}

	//アンロックを行い、表示する文章を返す
	private string Unlock(string[] param)
	{
		var eveman = EventManager.instance;
		switch (param[1])
		{
			case "チャプター":
				int scenarioID = int.Parse(param[2]);
				int chapterID = int.Parse(param[3]);
				SaveData.UnlockChapter(scenarioID, chapterID, true);
				// Opening chapter 1 is announced as the whole scenario being unlocked; any other
				// chapter is shown as scenario-chapter, for example 2-3.
				if (chapterID == 1)
				{
					return "シナリオ「" + eveman.eventDB.GetScenarioName(scenarioID) + "」が解放されました！";
				}
				return "チャプター" + scenarioID + "-" + chapterID + "が解放されました！";
			case "キャラ":
				var status = eveman.battleData.charDB.FindChar(param[2], param.Length > 3 ? int.Parse(param[3]) : -1);
				SaveData.UnlockChar(status.charID, true);
				return status.rankedName + "が編成できるようになりました！";
			case "陰":
			case "陽":
				// Yin and yang share one path: the kind picks which database is searched by name
				// and which save slot is written.
				int yinYan = (param[1] == "陰") ? OnmyoDama.Type.yin : OnmyoDama.Type.yan;
				var db = (yinYan == OnmyoDama.Type.yin) ? eveman.onmyoDB.dbYin : eveman.onmyoDB.dbYan;
				int index = Array.FindIndex(db, o => o.name == param[2]);
				SaveData.UnlockOnmyoDama(yinYan, index, true);
				return "陰陽玉の" + param[1] + "「" + db[index].name + "」を手に入れました！";
		}
		// Unrecognised kinds are logged and return null, so the caller skips both the sound and
		// the announcement.
		Debug.LogError("Unknown unlock command " + param[1]);
		return null;
	}
}
