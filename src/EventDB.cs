/*
 * Holds the scenario database as a ScriptableObject and answers queries by one-based scenario and
 * chapter IDs. An out-of-range ID logs an error and returns an empty value (empty string, 0,
 * false, null or an empty array). Progress queries combine the chapter arrays with SaveData unlock
 * and achievement flags, and EventData supplies achievement counts and triggers. GetPlotData takes
 * the zero-based IDs held in an EventTrigger, adds one for validation, and returns a placeholder
 * plot when no plot matches.
 */
using System;
using System.Linq;
using System.Diagnostics;
using UnityEngine;

//シナリオデータ構造定義
[Serializable]
public class PlotCommand
{
	/// <summary>
	/// The command's words; the placeholder built in GetPlotData uses single-element arrays.
	/// </summary>
	public string[] param;
}

[Serializable]
public class PlotData
{
	/// <summary>
	/// Compared with the zero-based trigger.id.index in GetPlotData.
	/// </summary>
	public int triggerIndex;
	public PlotCommand[] commands = new PlotCommand[]{};
}

[Serializable]
public class ScenarioData
{
	public string scenarioName;
	public ChapterData[] chapters;
}

[Serializable]
public class EventDB : ScriptableObject
{
	public ScenarioData[] db;

	private bool IsInvalidScenarioID(int scenarioID)
	{
		// Valid IDs run from 1 to db.Length; with three scenarios, 0 and 4 are rejected.
		return scenarioID <= 0 || scenarioID > db.Length;
	}

	private bool IsInvalidChapterID(int scenarioID, int chapterID)
	{
		// The scenario is checked first, so db[scenarioID - 1] is only indexed when it exists.
		// Valid chapters run from 1 to that scenario's chapter count.
		return IsInvalidScenarioID(scenarioID) || chapterID <= 0 || chapterID > db[scenarioID - 1].chapters.Length;
	}

	/// <summary>
	/// シナリオ一覧数を返す
	/// </summary>
	public int GetScenarioCount()
	{
		return db.Length;
	}

	/// <summary>
	/// シナリオ名を返す
	/// </summary>
	/// <param name="scenarioID">0～</param>
	public string GetScenarioName(int scenarioID)
	{
		if (IsInvalidScenarioID(scenarioID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
			return string.Empty;
		}
		return db[scenarioID - 1].scenarioName;
	}

	/// <summary>
	/// チャプター一覧数を返す
	/// </summary>
	/// <param name="scenarioID">0～</param>
	public int GetChapterCount(int scenarioID)
	{
		if (IsInvalidScenarioID(scenarioID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
			return 0;
		}
		return db[scenarioID - 1].chapters.Length;
	}

	/// <summary>
	/// チャプター一覧の中でプレイ可能な数を返す
	/// </summary>
	/// <param name="scenarioID">0～</param>
	public int GetUnlockedChapterCount(int scenarioID)
	{
		if (IsInvalidScenarioID(scenarioID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
			return 0;
		}
		var size = db[scenarioID - 1].chapters.Length;
		// Counts only consecutively unlocked chapters from 1. If chapters 1 and 2 are unlocked and
		// 3 is locked, the result is 2 even when chapter 4 is unlocked.
		for (int i = 1; i <= size; ++i)
		{
			if (!SaveData.IsChapterUnlocked(scenarioID, i))
			{
				return i - 1;
			}
		}
		return size;
	}

	/// <summary>
	/// 指定シナリオの見れるチャプター全てクリア済みかどうか
	/// </summary>
	public bool IsScenarioCleared(int scenarioID)
	{
		if (IsInvalidScenarioID(scenarioID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
			return false;
		}

		var size = db[scenarioID - 1].chapters.Length;
		for (int i = 1; i <= size; ++i)
		{
			// Reaching the first extra chapter returns true without checking its own unlock, so it
			// and every later chapter are ignored.
			if (GetChapterData(scenarioID, i).isExtra)
			{
				return true;
			}
			if (!SaveData.IsChapterUnlocked(scenarioID, i))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// チャプターデータを返す
	/// </summary>
	/// <param name="scenarioID">0～</param>
	/// <param name="chapterID">0～</param>
	public ChapterData GetChapterData(int scenarioID, int chapterID)
	{
		if (IsInvalidChapterID(scenarioID, chapterID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", scenarioID, chapterID));
			return null;
		}
		return db[scenarioID - 1].chapters[chapterID - 1];
	}

	/// <summary>
	/// 残りのイベント数を返す
	/// </summary>
	public int GetAchivementCount(int scenarioID, int chapterID)
	{
		if (IsInvalidChapterID(scenarioID, chapterID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", scenarioID, chapterID));
			return 0;
		}

		// EventData takes zero-based indices, hence the conversion.
		return EventData.GetAchivementNum(scenarioID - 1, chapterID - 1);
	}

	/// <summary>
	/// 残りのイベントの消化率を返す
	/// </summary>
	public float GetAchivementProgress(int scenarioID, int chapterID)
	{
		if (IsInvalidChapterID(scenarioID, chapterID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", scenarioID, chapterID));
			return 0f;
		}

		var size = GetAchivementCount(scenarioID, chapterID);
		// A chapter with no events counts as fully complete.
		if (size <= 0)
		{
			return 1f;
		}

		var progress = 0f;
		for (int i = 0; i < size; ++i)
		{
			// Achievement numbers are one-based here; for example, 3 of 4 open returns 0.75.
			if (SaveData.IsAchivementOpen(scenarioID, chapterID, i + 1))
			{
				++progress;
			}
		}
		return progress / size;
	}

	public CharID[] GetEventChar(int scenarioID, int chapterID, int triggerIndex)
	{
		// triggerIndex is zero-based. An invalid chapter gives a count of 0, so any index is
		// rejected, after GetAchivementCount has logged its own error.
		if (triggerIndex >= GetAchivementCount(scenarioID, chapterID))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}:{2}", scenarioID, chapterID, triggerIndex));
			return new CharID[]{};
		}

		var et = EventData.FindTrigger(scenarioID - 1, chapterID - 1, triggerIndex);
		if (et == null)
			return new CharID[]{};
		else
			return et.eventMembers;
	}

	public PlotData GetPlotData(EventTrigger trigger)
	{
		// Trigger IDs are zero-based, so one is added for validation, and db is then indexed with
		// them directly.
		if (IsInvalidChapterID(trigger.id.scenario + 1, trigger.id.chapter + 1))
		{
			UnityEngine.Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", trigger.id.scenario + 1, trigger.id.chapter + 1));
			return null;
		}
		var plot = db[trigger.id.scenario].chapters[trigger.id.chapter]
			.plots.FirstOrDefault(p => p.triggerIndex == trigger.id.index);

		//プロットが登録されていない場合はブランクのプロットを作って返す
		if (plot == null)
		{
			// The placeholder holds two single-word commands: a label such as "Chapter 1-2:1" for
			// scenario 0, chapter 1, index 0, and a not-found message.
			plot = new PlotData();
			plot.triggerIndex = trigger.id.index;
			plot.commands = new PlotCommand[]{
				new PlotCommand(){ param = new string[]{ string.Format("Chapter {0}-{1}:{2}", trigger.id.scenario + 1, trigger.id.chapter + 1, trigger.id.index + 1)} },
				new PlotCommand(){ param = new string[]{ "プロットデータが見つかりません" } }
			};
		}

		return plot;
	}
}
