/*
 * Describes one stage as serialized data and picks its preview sprite name from the stage's unlock
 * state in SaveData.
 */
using UnityEngine;

[System.Serializable]
public class StageData
{
	public static readonly StageData Random = new StageData() {
		sceneName = "Random",
		isBattleStage = true,
	};
	
	private const string UnknownSpriteName = "Stage Unknown";
	
	[SceneNameAttribute(false)]
	public string sceneName;
	public string stageName;
	public bool isBattleStage;

	public string stageSpriteName {
		get {
			// An unlocked stage maps to "Stage " plus its scene name, e.g. "Stage Moon"; locked
			// stages share the unknown sprite.
			if (SaveData.IsStageSelectable(sceneName))
				return "Stage " + sceneName;
			else
				return UnknownSpriteName;
		}
	}
}
