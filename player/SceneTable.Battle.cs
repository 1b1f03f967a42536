// The battle stages: each holds the BattleManager (on the Manager layer, with its prefabs, spawn points and team
// roots), the BattleCamera with the main camera, and what the stage itself shows. The match comes from the
// BattleData asset; BattleManager makes the HUD, the parties, the outposts and the controllers from it.
using UnityEngine;

public static partial class SceneTable
{
	/// <summary>Match length of a stage in seconds.</summary>
	public const int MatchTime = 300;

	static partial void RegisterBattle()
	{
		foreach (var name in SaveData.BattleSceneNameList) {
			var stage = name;
			Scene(stage, () => BattleStage(stage));
		}
	}

	static void BattleStage(string stage)
	{
		// The UI, sound and fade keep running while the battle pauses (BattleTime leaves the NGUI layer alone).
		foreach (var root in roots)
			foreach (var t in root.GetComponentsInChildren<Transform>(true))
				t.gameObject.layer = LayerMask.NameToLayer("NGUI");
		// The stage's own music, which the opening starts after its jingle.
		foreach (var root in roots)
			foreach (var sound in root.GetComponents<SoundManager>()) {
				sound.defaultIntro = (AudioClip)Resources.Placeholder(typeof(AudioClip), "bgm_" + stage + "_intro");
				sound.defaultBGM = (AudioClip)Resources.Placeholder(typeof(AudioClip), "bgm_" + stage);
			}

		var camera = Add<BattleCamera>(c => {
			c.zoomSpeed = 5f;
			c.distanceMin = 10f;
			c.distanceMax = 30f;
			c.birdviewAngle = 60f;
			c.birdviewDistance = 45f;
			c.birdviewCenter = new Vector3(0f, 0f, -4f);
			Drop(c.mainCamera, c.vignetting, c.colorCorrection, c.twirl);
			var main = new GameObject("Main Camera");
			main.tag = "MainCamera";
			main.transform.SetParent(c.transform, false);
			c.mainCamera = main.AddComponent<Camera>();
			c.vignetting = main.AddComponent<Vignetting>();
			c.colorCorrection = main.AddComponent<ColorCorrectionCurves>();
			c.colorCorrection.enabled = false;
			c.twirl = main.AddComponent<TwirlEffect>();
			c.twirl.enabled = false;
			Child(c.gameObject, c.specaAreaRenderer);
		});

		Add<BattleManager>(m => {
			m.gameObject.layer = LayerMask.NameToLayer("Manager");
			var view = m.gameObject.AddComponent<NetworkView>();
			view.observed = m;
			m.partyPrefab = Asset<GameObject>("Battle/Party");
			m.outpostPrefab = Asset<GameObject>("Battle/Outpost");
			m.powerSpotPrefab = Asset<GameObject>("Battle/PowerSpot");
			m.battleHUDPrefab = Asset<GameObject>("Battle/BattleHUD");
			m.playerController = Asset<GameObject>("Battle/PlayerController");
			m.spectatorController = Asset<GameObject>("Battle/SpectatorController");
			m.aiManager = Asset<GameObject>("Battle/AIManager");
			m.uberFxPrefab = Asset<GameObject>("Battle/UberFx");
			m.blobShadowPrefab = Asset<GameObject>("Battle/BlobShadow");
			m.battleData = Asset<BattleData>("BattleData");
			Drop(m.battleCamera);
			m.battleCamera = camera;
			m.time = MatchTime;
			// Outposts stand by the team's edge of the field, one a lane (z > 7.5, the middle, z < -7.5).
			m.spawnPoint = new Transform[BattleManager.TeamSize * BattleManager.PartySize];
			for (int team = 0; team < BattleManager.TeamSize; team++)
				for (int party = 0; party < BattleManager.PartySize; party++) {
					var point = new GameObject("Spawn Point " + (team + 1) + "-" + (party + 1)).transform;
					point.SetParent(m.transform, false);
					point.position = new Vector3(team == 0 ? -17f : 17f, 0f, 12f - 12f * party);
					point.rotation = Quaternion.Euler(0f, team == 0 ? 90f : 270f, 0f);
					m.spawnPoint[BattleManager.PartySize * team + party] = point;
				}
			m.teamRoot = new Transform[BattleManager.TeamSize];
			for (int team = 0; team < BattleManager.TeamSize; team++) {
				m.teamRoot[team] = new GameObject("Team " + (team + 1)).transform;
				m.teamRoot[team].SetParent(m.transform, false);
			}
		});

		// The souls drifting over the stairs and gardens of Hakugyokurou.
		if (stage == "Hakugyoku Stair")
			Add<StairSoulSpawner>(s => s.soulPrefab = Asset<GameObject>("Fx/Soul"));
		else if (stage == "Hakugyoku Ro")
			Add<HakugyokuSoulSpawner>(s => s.soulPrefab = Asset<GameObject>("Fx/Soul"));
	}

	/// <summary>Removes the blank placeholders of fields that the scene fills with its own objects.</summary>
	static void Drop(params Component[] placeholders)
	{
		foreach (var c in placeholders)
			Object.DestroyImmediate(c.gameObject);
	}
}
