/*
 * A scenario tile. In Awake it caches its sprite and tween, hides its chapter tiles, and reads
 * SaveData to set isEnable and numAvairable, which ScenarioMenu uses to bound chapter navigation.
 * Hover enlarges it, and clicks send its ID to SelectScenario.
 */
using UnityEngine;
using JALDADOR;

public class ScenarioPanel : MonoBehaviour
{
	public ScenarioMenu menu;
	public int scenarioID;
	public int lastSelectedChapterID;
	public UISprite locked;
	public ScenarioChapterPanel[] chapters;
	private bool isEnable_ = true;

	public UISprite sprite { get; private set; }
	public TweenColor tween { get; private set; }

	public bool isEnable {
		get { return isEnable_; }
		// Enabling hides the lock overlay, while disabling swaps the sprite name for IDs above 2.
		// The setter reads sprite, so it must run after Awake caches it.
		set {
			isEnable_ = value;
			if (isEnable_) {
				locked.gameObject.SetActive (false);
			} else {
				if (scenarioID > 2) {
					sprite.spriteName = "panel_sXX";
				}
			}
		}
	}
	/// <summary>
	/// Stays 0 for a scenario that SaveData reports as locked.
	/// </summary>
	public int numAvairable { get; private set; }

	void Awake ()
	{
		sprite = GetComponent<UISprite> ();
		tween = GetComponent<TweenColor> ();
		foreach (var chapter in chapters) {
			chapter.gameObject.SetActive (false);
		}

		if (SaveData.IsScenarioUnlocked (scenarioID)) {
			isEnable = true;
			numAvairable = menu.eventDB.GetUnlockedChapterCount (scenarioID);
		} else {
			isEnable = false;
		}
	}

	private void OnHover (bool isOver)
	{
		transform.localScale = isOver ? new Vector3 (1.03f, 1.05f, 1f) : Vector3.one;
	}
	
	private void OnClick ()
	{
		transform.localScale = Vector3.one;
		menu.SelectScenario (scenarioID);
	}
}
