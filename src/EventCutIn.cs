/*
 * Plays a scripted event sequence over the battle screen. BeginPlot resets the flags, destroys
 * portraits left from the previous run, shows the event number and starts the ExecuteCommand
 * coroutine. That coroutine drives portraits, the camera and dialogue through the helpers here.
 * PlotText types each line one character at a time and polls the clicked and skipping flags, which
 * SkipCurrent, SkipAll and CancelSkip set from input. Characters are kept in casts, keyed by their
 * script name, and GetBattleActor resolves script names to battle units. EndPlot fades everything
 * out and sets isDone.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

///<summary>
///イベント台詞表示シーケンス
///</summary>
public partial class EventCutIn : MonoBehaviour
{
	/// <summary>
	/// Slots per team: slots 0 to 5 are the player's and 6 to 11 the enemy's. The value is also the
	/// initial capacity of casts.
	/// </summary>
	private const int TeamMemberSize = 6;

	public UISprite eventNo;
	public UITweener eventNoTween;

	public GameObject title;

	public GameObject window; //文章用ウィンドウ
	public UITweener windowTween;
	public UILabel charNameLabel;
	public UILabel content;
	public GameObject next; //次に進む(クリック)マーク

	public GameObject skip;

	public TweenAlpha masterTween;

	/// <summary>
	/// Set by SkipCurrent and SkipAll, and reset by PlotText. The first click completes the line
	/// being typed; the next one dismisses it.
	/// </summary>
	private bool clicked = false; //トークを進める要求が来たかどうか
	/// <summary>
	/// While true, every PlotText wait and the MoveCamera interpolation end at once. It stays set
	/// until CancelSkip or the next BeginPlot.
	/// </summary>
	private bool skipping = false; //スキップ

	/// <summary>
	/// Captured in Start before any scrolling. Every scroll offset is measured from here, and
	/// BeginPlot restores it.
	/// </summary>
	private Vector3 contentDefaultPos; //基準位置

	/// <summary>
	/// 表示ウィンドウに登場したキャラクターのデータ
	/// </summary>
	private class EventCast
	{
		/// <summary>
		/// party stays null when the character was found only among the event members, or when no
		/// BattleManager exists.
		/// </summary>
		public EventCast(string charName, string actualName, UITexture paperdoll, PartyBehaviour party)
		{
			this.charName = charName;
			this.actualName = actualName;
			this.party = party;
			this.paperdoll = paperdoll;
		}

		public string charName { get; private set; }		//イベントデータ記載のキャラ名
		public string actualName { get; private set; }		//ランク含む正式名
		public UITexture paperdoll { get; private set; }	//イラスト用テクスチャ
		public PartyBehaviour party { get; private set; }	//戦場にいるキャラの場合のみ参照あり

		//X座標設定
		public void SetPos(float x)
		{
			// Only x changes: y is kept and z is forced to 0.
			paperdoll.transform.localPosition = new Vector3(x, paperdoll.transform.localPosition.y, 0);
		}

		//移動設定
		public void MoveTo(float x, float time, string easetype)
		{
			// Tweens only the local x, so the portrait's y is untouched.
			iTween.MoveTo(paperdoll.gameObject, iTween.Hash(
					"x", x,
					"islocal", true,
					"easetype", easetype,
					"time", time
				));
		}
	}

	//イベント中に表示指定されたキャラデータリスト
	private Dictionary<string, EventCast> casts;

	//カメラ移動先座標
	private Vector3 preBattleEventCameraPosition;

	//キャラ位置テーブル
	private static readonly Dictionary<string, float> CastPos = new Dictionary<string, float>()
	{
		{ "左外", -900.0f },
		{ "左枠", -512.0f },
		{ "左縁", -410.0f },
		{ "左端", -340.0f },
		{ "左", -170.0f },
		{ "中央", 0.0f },
		{ "右", 170.0f },
		{ "右端", 340.0f },
		{ "右縁", 410.0f },
		{ "右枠", 512.0f },
		{ "右外", 900.0f }
	};

	//アンロック表示用色
	private static readonly Color UnlockColor = JALDADOR.Utils.ColorRGB(255, 200, 0);

	//特殊攻撃コマに表示される色
	private static readonly Color SpecaColor = JALDADOR.Utils.ColorRGB(80, 230, 255);

	//バフ表示用色
	private static readonly Color BuffColor = JALDADOR.Utils.ColorRGB(170, 255, 80);

	//デバフ表示用色
	private static readonly Color DebuffColor = JALDADOR.Utils.ColorRGB(250, 100, 255);

	//テキストの表示速度
	public float defaultDelay = 0.05f;

	//同時に表示する行数の上限
	public int maxLine = 3;

	//表示が終わったかどうかのフラグ
	public bool isDone { get; private set; }

	/// <summary>
	/// contentDefaultPos and casts are first set here, so BeginPlot must not run before Start.
	/// </summary>
	void Start()
	{
		title.SetActive(false);
		window.SetActive(false);
		next.SetActive(false);
		skip.SetActive(false);
		casts = new Dictionary<string, EventCast>(TeamMemberSize);
		contentDefaultPos = content.transform.localPosition;
	}

	/// <summary>
	/// プロット（シナリオ台詞データ）の再生開始
	/// </summary>
	/// <param name="plot">プロットデータ</param>
	public void BeginPlot(PlotData plot, EventTrigger trigger)
	{
		isDone = false;
		clicked = false;
		skipping = false;

		skip.SetActive(true);
		// EndPlot only fades portraits, so they are destroyed here before the dictionary is
		// cleared.
		foreach (var cast in casts.Values) Destroy(cast.paperdoll.gameObject);
		casts.Clear();

		// Only triggers below EventData.MaxAchivement get a number sprite; for example, index 0
		// shows "event no 1".
		if (trigger.id.index < EventData.MaxAchivement)
		{
			eventNo.gameObject.SetActive(true);
			eventNo.spriteName = "event no " + (trigger.id.index + 1);
			eventNoTween.ResetToBeginning();
			eventNoTween.PlayForward();
		}
		else
		{
			eventNo.gameObject.SetActive(false);
		}

		// Stops the slide-out tween from EndPlot and any scroll tween before resetting positions,
		// so a running tween cannot override the reset.
		iTween.Stop(window);
		window.SetActive(false);
		iTween.Stop(content.gameObject);
		content.transform.localPosition = contentDefaultPos;

		// isDone turns true only when EndPlot runs.
		StartCoroutine(ExecuteCommand(plot));
	}

	/// <summary>
	/// 終了処理(必須でないところを片づけ)
	/// </summary>
	private void EndPlot()
	{
		// Portraits are faded out here; they are destroyed and the dictionary is cleared at the
		// next BeginPlot.
		foreach (var paperdoll in casts.Values.Select(c => c.paperdoll))
		{
			TweenAlpha.Begin(paperdoll.gameObject, 0.2f, 0.0f);
		}
		if (window.activeSelf)
		{
			// Slides the window down to y -456; PlotText puts it back at -230 when it reopens.
			iTween.MoveTo(window, iTween.Hash(
				"y", -456,
				"islocal", true,
				"time", 0.5f,
				"easetype", iTween.EaseType.easeInBack
				));
		}
		eventNoTween.PlayReverse();
		title.SetActive(false);
		next.SetActive(false);
		skip.SetActive(false);

		isDone = true;
	}

	/// <summary>
	/// 今表示しているセリフだけをスキップ
	/// </summary>
	public void SkipCurrent()
	{
		// While text is typing, this shows the whole line; while the next mark is shown, it
		// advances.
		clicked = true;
	}

	/// <summary>
	/// スキップの有効化
	/// </summary>
	public void SkipAll()
	{
		// clicked is set as well, so that a PlotText wait already in progress ends immediately.
		clicked = true;
		skipping = true;
		skip.SetActive(false);
	}

	/// <summary>
	/// スキップのキャンセル
	/// </summary>
	public void CancelSkip()
	{
		skipping = false;
		skip.SetActive(true);
	}

	//キャラを追加
	private void CreateEventCast(string charName, int rank, float x)
	{
		// Casts added earlier are drawn above later ones: the first gets depth 10, the second 9,
		// and so on.
		int targetDepth = 9 - casts.Count;
		var paperdoll = NGUITools.AddChild<UITexture>(gameObject);
		paperdoll.pivot = UIWidget.Pivot.Bottom;
		// The portrait starts invisible at y -314, pivoted at the bottom; it fades in only if a
		// texture is found.
		paperdoll.color = Color.gray;
		paperdoll.depth = targetDepth + 1;
		paperdoll.alpha = 0f;
		paperdoll.transform.localPosition = Vector3.down * 314f;
		paperdoll.gameObject.name = charName;
		string actualName = string.Empty;
		PartyBehaviour foundPartyBehaviour = null;

		//戦場に参加しているキャラから探す
		for (int i = 0; i < BattleData.MemberSize; ++i)
		{
			// The offset starts the search at slot TeamMemberSize. With 12 slots, i = 0..5 visits
			// enemy slots 6..11, then i = 6..11 visits player slots 0..5.
			int memberSlotIndex = (i + TeamMemberSize) % BattleData.MemberSize; // 0~ 5がプレイヤー軍, 6~11が敵軍
			// A negative entry marks an empty slot.
			if (EventManager.instance.battleData.member[memberSlotIndex] < 0)
			{
				continue;
			}
			var bc = EventManager.instance.battleData.GetBattleCharPrefab(memberSlotIndex);
			// This is a substring match, so the first hit in search order wins. A rank below 0
			// accepts any rank.
			if (bc.status.charName.Contains(charName))
			{
				if (rank >= 0 && bc.status.charID.rank != rank)
				{
					continue; //ランク指定と不一致なら無視
				}
				paperdoll.mainTexture = bc.paperdoll;
				paperdoll.SetDimensions(bc.paperdoll.width, bc.paperdoll.height);
				if (BattleManager.exists)
				{
					// Maps a slot to its party: team = slot / 6, row = (slot mod 6) / 2, place =
					// slot % 2. For example, slot 9 gives team 1, row 1, place 1.
					int teamIndex = memberSlotIndex / TeamMemberSize;
					int row = (memberSlotIndex - TeamMemberSize * teamIndex) / 2;
					int place = memberSlotIndex % 2;
					var party = BattleManager.instance.parties[teamIndex, row];
					foundPartyBehaviour = party;
					actualName = party.GetCharByIndex(place).status.rankedName;
				}
				else
				{
					actualName = bc.status.rankedName;
				}
				break;
			}
		}

		//選択者リストから探す
		if (paperdoll.mainTexture == null)
		{
			// Event members are searched only when no battle slot matched.
			foreach (var bc in EventManager.instance.eventMember)
			{
				if (bc.status.charName.Contains(charName))
				{
					if (rank >= 0 && bc.status.charID.rank != rank)
					{
						continue; //ランク指定と不一致なら無視
					}
					paperdoll.mainTexture = bc.paperdoll;
					paperdoll.SetDimensions(bc.paperdoll.width, bc.paperdoll.height);
					actualName = bc.status.rankedName;
					break;
				}
			}
		}

		// If nothing matched, the cast is still registered, with an empty actualName and an
		// invisible portrait, so later commands using the name still find an entry.
		if (paperdoll.mainTexture == null)
		{
			//見つからなかった。デバッグ情報を含めたログを上げる
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("Unloaded char " + charName + (rank < 0 ? "(any)" : new String('★', rank)));
			sb.AppendLine("==== loaded char list ====");
			sb.AppendLine("---- player ----");
			int playerMemberLen = TeamMemberSize;
			foreach (var status in Enumerable.Range(0, BattleData.MemberSize).Select(i => EventManager.instance.battleData.GetCharStatus(i)))
			{
				if (status == null)
				{
					sb.AppendLine("- none -");
				}
				else
				{
					sb.AppendLine(status.rankedName);
				}
				// After the first six statuses the log switches to the enemy header.
				if (--playerMemberLen == 0) { sb.AppendLine("---- enemy  ----"); };
			}
			sb.AppendLine("---- event  ----");
			foreach (var status in EventManager.instance.eventMember.Select(bc => bc.status))
			{
				sb.AppendLine(status.rankedName);
			}
			Debug.LogError(sb.ToString());
		}
		else
		{
			TweenAlpha.Begin(paperdoll.gameObject, 0.5f, 1.0f);
		}

		var eventCast = new EventCast(charName, actualName, paperdoll, foundPartyBehaviour);
		eventCast.SetPos(x);
		// Dictionary.Add throws if this charName is already in casts.
		casts.Add(charName, eventCast);
	}

	//演出用キャラ指定文字列から特定ユニット取得を試みる（表示用、演出用）
	//1.人物名指定
	//2.拠点名指定(自軍or敵軍)+(拠点IDorなし(本陣が対象になる))
	private BattleActor GetBattleActor(string targetName)
	{
		// Outside battle, every name resolves to null.
		if (!BattleManager.exists)
			return null;

		//生成したイベントキャラクターリストからヒットしたらそれを使う
		EventCast eventCast;
		// A registered cast returns its party even when that is null; the name table below is not
		// consulted.
		if (casts.TryGetValue(targetName, out eventCast))
		{
			return eventCast.party;
		}

		switch (targetName)
		{
			case "敵1":
				// For scenario 1, chapters 1 and 2, "敵1" resolves to enemy row 1 instead of row 0.
				int row =
					(EventManager.instance.scenarioID == 1
					&& EventManager.instance.chapterID < 3)
						? 1 : 0;
				return BattleManager.instance.parties[1, row];
			case "敵2":
				return BattleManager.instance.parties[1, 1];
			case "敵3":
				return BattleManager.instance.parties[1, 2];
			case "敵拠点1":
				return BattleManager.instance.outposts[1, 0];
			case "敵拠点2":
				return BattleManager.instance.outposts[1, 2];
			case "敵本陣":
				return BattleManager.instance.outposts[1, 1];
			case "自拠点1":
				return BattleManager.instance.outposts[0, 0];
			case "自拠点2":
				return BattleManager.instance.outposts[0, 2];
			case "自本陣":
				return BattleManager.instance.outposts[0, 1];
		}
		return null;
	}

	//指定位置へのカメラ移動
	private IEnumerator MoveCamera(Vector3 position)
	{
		// If the camera component is enabled, SetPos handles the move. Otherwise the camera is
		// lerped by deltaTime × zoomSpeed each frame until it is within about 0.03 units, or until
		// skipping, and then snapped into place.
		var batcam = BattleManager.instance.battleCamera;
		batcam.Birdview(false);

		if (batcam.enabled)
		{
			batcam.SetPos(position);
		}
		else
		{
			//現在の位置から指定位置まで補完移動を行い停止
			preBattleEventCameraPosition = position;
			while (
				(batcam.transform.position - preBattleEventCameraPosition).sqrMagnitude > 0.001f
				&& !skipping
				)
			{
				var t = Time.deltaTime * batcam.zoomSpeed;
				batcam.transform.position =
					Vector3.Lerp(batcam.transform.position, preBattleEventCameraPosition, t);
				yield return null;
			}
			batcam.transform.position = position;
		}
	}

	//キャラが喋る（デフォルトでは白文字表示）
	private IEnumerator PlotText(string charName, string text)
	{
		// The overloads fill in defaultDelay and white for whichever arguments are omitted.
		return PlotText(charName, text, defaultDelay, Color.white);
	}

	//キャラが喋る（スクロール速度指定あり）
	private IEnumerator PlotText(string charName, string text, float delay)
	{
		return PlotText(charName, text, delay, Color.white);
	}

	//キャラが喋る（文字色指定あり）
	private IEnumerator PlotText(string charName, string text, Color color)
	{
		return PlotText(charName, text, defaultDelay, color);
	}

	//キャラが喋る（文字色、スクロール速度指定あり）
	private IEnumerator PlotText(string charName, string text, float delay, Color color)
	{
		content.text = string.Empty;
		content.color = color;
		if (string.IsNullOrEmpty(charName))
		{
			charNameLabel.text = string.Empty;
			title.SetActive(false);
		}
		else
		{
			charNameLabel.text = charName;
			title.SetActive(true);
		}
		this.next.SetActive(false);

		// The window opens only if it is hidden, then waits 0.5 s of real time for its tween
		// unless skipping.
		if (!window.activeSelf)
		{
			window.transform.localPosition = new Vector3(0, -230, 0);
			window.SetActive(true);
			windowTween.ResetToBeginning();
			windowTween.PlayForward();
			//スクロールアニメーション待機処理
			float waitForward = Time.realtimeSinceStartup + 0.5f;
			while (!skipping && Time.realtimeSinceStartup < waitForward)
			{
				yield return null;
			}
		}

		// With zero delay the text appears at once, and no scroll adjustment is made in this
		// branch.
		if (delay == 0f)
		{
			//ノータイムの場合は瞬時に台詞を表示
			content.text = text;
		}
		else
		{
			// Cleared so that a click during the window-open wait does not cut the typing short.
			clicked = false;
			var maxLineTmp = maxLine;
			int lineCount;
			for (int i = 0; i < text.Length; i++)
			{
				if (clicked || skipping)
				{
					content.text = text;
					// Lines are counted from '\n'. For example, 5 lines with maxLine 3 raise the
					// text by 36 × (5 − 3) = 72.
					lineCount = content.text.Count(c => c == '\n') + 1;
					if (lineCount > maxLineTmp)
					{
						content.transform.localPosition = contentDefaultPos + Vector3.up * (36 * (lineCount - maxLine));
					}
					break;
				}

				var current = text[i];
				// A lookahead character, '\0' at the end, that decides how '？' and '！' pause.
				var next = i < text.Length - 1 ? text[i + 1] : default(char);
				content.text += current;

				//テキストの表示終わり⇒全文表示用ウェイト
				switch (current)
				{
					// A '\r' pauses 0.5 s of real time, independent of delay.
					case '\r':
						float waitShow = Time.realtimeSinceStartup + 0.5f;
						while (!clicked && !skipping && Time.realtimeSinceStartup < waitShow)
						{
							yield return null;
						}
						break;
					//ほぼ文章終わり
					case '、':
					case '…':
					case '・':
						// Commas and ellipses pause for five times the delay; 0.05 gives 0.25 s.
						float waitComma = Time.realtimeSinceStartup + delay * 5;
						while (!clicked && !skipping && Time.realtimeSinceStartup < waitComma)
						{
							yield return null;
						}
						break;
					case '？':
					case '！':
						// continue advances the for loop, skipping both the wait and the scroll
						// check. So in "！？" only the last mark pauses, and a mark before '）' gets
						// the normal delay.
						if (next == '？' || next == '！') { continue; }
						if (next == '）') { goto default; }
						goto case '。';
					//だいたい文章終わり
					case '。':
						// A sentence end pauses for ten times the delay; 0.05 gives 0.5 s.
						float waitPeriod = Time.realtimeSinceStartup + delay * 10;
						while (!clicked && !skipping && Time.realtimeSinceStartup < waitPeriod)
						{
							yield return null;
						}
						break;
					default:
						//普通の一文字表示
						float wait = Time.realtimeSinceStartup + delay;
						while (!clicked && !skipping && Time.realtimeSinceStartup < wait)
						{
							yield return null;
						}
						break;
				}

				// Scrolls up 36 units per line beyond maxLine, with a 0.2 s tween, each time the
				// line count passes its previous maximum. Clearing clicked here drops a click made
				// just before the new line.
				if (!skipping)
				{
					lineCount = content.text.Count(c => c == '\n') + 1;
					if (lineCount > maxLineTmp)
					{
						//2行目以降の時にスクロールしていく演出を入れてみる
						clicked = false;
						maxLineTmp = lineCount;
						iTween.Stop(content.gameObject);
						iTween.MoveTo(content.gameObject, iTween.Hash(
							"y", contentDefaultPos.y + (36 * (lineCount - maxLine)),
							"islocal", true,
							"time", 0.2f
							));
					}
				}
			}
		}

		// When skipping, the line stays up only for defaultDelay and no click is needed.
		if (skipping)
		{
			yield return new WaitForSeconds(defaultDelay);
		}
		else
		{
			this.next.SetActive(true);
			clicked = false;
			// Waits indefinitely, with the next mark shown, until SkipCurrent or SkipAll sets
			// clicked.
			while (!clicked)
			{
				yield return null;
			}
			clicked = false;
		}

		//表示を片付け、次のプロットへ
		content.text = string.Empty;
		charNameLabel.text = string.Empty;
		title.SetActive(false);
		this.next.SetActive(false);
	}
}
