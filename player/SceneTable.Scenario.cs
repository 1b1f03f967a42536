// The scenario scenes: the chapter wheel (Scenario) and the pre-match plot (PreMatch).
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterScenario()
	{
		Scene("Scenario", () => Add<ScenarioMenu>(m => {
			m.battleData = Asset<BattleData>("BattleData");
			m.eventDB = Asset<EventDB>("EventDB");
			m.stageDB = Asset<StageDB>("StageDB");
			m.eventManagerPrefab = Asset<GameObject>("Scenario/EventManager");
			m.newSignPrefab = Asset<GameObject>("Scenario/NewSign");
			m.textPlotDelay = 0.02f;
			m.scenarioTitleSpriteName = new string[m.eventDB.GetScenarioCount()];
			for (int i = 0; i < m.scenarioTitleSpriteName.Length; i++)
				m.scenarioTitleSpriteName[i] = "title s" + (i + 1);
			m.eventFlagSpriteName = new[] { "flag closed n", "flag closed h", "flag opened n", "flag opened h" };

			// The wheel: a slot a scenario, its panel on it; each chapter of it on its own slot.
			m.scenarioPanel = new ScenarioPanel[m.eventDB.GetScenarioCount()];
			for (int s = 0; s < m.scenarioPanel.Length; s++) {
				var panel = WheelSlot(m.wheelRoot, "Scenario " + (s + 1)).AddComponent<UISprite>().gameObject;
				panel.AddComponent<TweenColor>();
				var p = panel.AddComponent<ScenarioPanel>();
				p.menu = m;
				p.scenarioID = s + 1;
				p.chapters = new ScenarioChapterPanel[m.eventDB.GetChapterCount(s + 1)];
				for (int c = 0; c < p.chapters.Length; c++) {
					var chapter = WheelSlot(m.wheelRoot, "Chapter " + (s + 1) + "-" + (c + 1)).AddComponent<UISprite>().gameObject;
					chapter.AddComponent<TweenColor>();
					p.chapters[c] = chapter.AddComponent<ScenarioChapterPanel>();
					p.chapters[c].menu = m;
					p.chapters[c].chapterID = c + 1;
				}
				Resources.Fill(p);
				m.scenarioPanel[s] = p;
			}

			// Ten flag buttons, named by their number; four face icons, each on its own frame.
			m.eventFlags = new UIButton[10];
			for (int i = 0; i < m.eventFlags.Length; i++) {
				var flag = new GameObject((i + 1).ToString());
				flag.transform.SetParent(m.transform, false);
				m.eventFlags[i] = flag.AddComponent<UIButton>();
			}
			m.eventFaceIcons = new UITexture[4];
			for (int i = 0; i < m.eventFaceIcons.Length; i++) {
				m.eventFaceIcons[i] = WheelSlot(m.gameObject, "Face " + (i + 1)).AddComponent<UITexture>();
			}
		}));

		Scene("PreMatch", () => Add<PreMatchMenu>());
	}

	/// <summary>An empty object under a parent, holding a child of its own: what the wheel turns or a frame hides.</summary>
	static GameObject WheelSlot(GameObject parent, string name)
	{
		var slot = new GameObject(name);
		slot.transform.SetParent(parent.transform, false);
		var inner = new GameObject(name);
		inner.transform.SetParent(slot.transform, false);
		return inner;
	}
}
