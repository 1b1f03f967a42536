/*
 * Holds one battle's setup: team names, the character and onmyo databases, twelve member slots,
 * mode and controller. LoadChar must run before CreateBattleChar or GetBattleCharPrefab. Prefabs
 * arrive asynchronously through coroutines on the given loader, so callers poll isLoaded.
 * UnloadChar destroys the prefabs and unloads all bundles. Onmyo effects are found by name among
 * OnmyoEffects' public static methods and invoked by reflection.
 */
using UnityEngine;
using System.Collections;
using System.Reflection;
using JALDADOR;

public sealed class BattleData : ScriptableObject {
	public enum GameMode {
		SingleTest,
		SingleScenario,
		SingleChallenge,
		MultiTest,
		MultiIPMatch,
		MultiLobbyMatch,		// 部屋作成によるオンライン対戦
		MultiRandomMatch,		// ランダムマッチメイキング
		/// <summary>
		/// Public, MultiFree and Community take MultiTest's value, so all four compare equal.
		/// </summary>
		Public = MultiTest,		// ここから上はネットワーク対戦
		MultiFree = MultiTest,
		Community = MultiTest,
	}
	public enum ControllerType {
		Player1, Player2, Spectator,
	}

	public const int TeamMemberSize = 6;
	public const int MemberSize = 12;

	public string[] teamName = new string[2];
	public CharDB charDB;
	public OnmyoDB onmyoDB;
	public OnmyoDama[] onmyoDama = new OnmyoDama[2];
	public int[] member = new int[MemberSize];
	public GameMode gameMode;
	public ControllerType controllerType;
	/// <summary>
	/// Player1 gives 0 and Player2 gives 1; Spectator gives 2, which IsOwnerTeam matches only for
	/// team id 2.
	/// </summary>
	public int controllerTeamID { get { return (int)controllerType; } }

	public int AIDifficulty;

	public AudioClip overrideIntro;
	public AudioClip overrideBGM;
	[SceneName(true)]
	public string sceneName;

	[System.NonSerialized]
	private GameObject[] prefabs;

	public bool IsOwnerTeam(int teamID) {
		return teamID == controllerTeamID;
	}
	public CharStatus GetCharStatus(int memberIndex) {
		return charDB[member[memberIndex]];
	}
	public bool isLoaded {
		get {
			if (prefabs == null) {
				return false;
			}
			for (int i = 0; i < MemberSize; i++) {
				// Slots holding an invalid id never get a prefab, so only valid slots are waited
				// on.
				if (charDB.isValid(member[i]) && prefabs[i] == null) {
					return false;
				}
			}
			return true;
		}
	}
	
	public void LoadChar(MonoBehaviour loader) {
		if (prefabs != null) {
			Debug.LogError("BattleData has been already loaded!");
			return;
		}
		AssetBundleLoader.LoadCommon();
		prefabs = new GameObject[MemberSize];
		for (int i = 0; i < MemberSize; i++) {
			if (charDB.isValid(member[i])) {
				// Copying i gives each callback its own slot; the for loop variable would
				// otherwise be shared by every closure.
				int index = i;
				CharStatus status = charDB[member[i]];
				loader.StartCoroutine(AssetBundleLoader.Load(status.assetName, o => {
					o.GetComponent<BattleChar>().SetCharStatus(status);
					prefabs[index] = o;
				}));
			}
		}
	}
	public void UnloadChar() {
		if (prefabs == null) {
			Debug.LogError("BattleData has been already unloaded!");
			return;
		}
		for (int i = 0; i < MemberSize; i++) {
			DestroyImmediate(prefabs[i]);
			prefabs[i] = null;
		}
		prefabs = null;
		AssetBundleLoader.UnloadAll();
	}
	public BattleChar CreateBattleChar(int memberIndex) {
		if (!charDB.isValid(member[memberIndex])) {
			Debug.LogError("Member[" + memberIndex + "] is not valid. (" + member[memberIndex] + ")");
			Debug.Break();
		}
		if (prefabs == null || prefabs[memberIndex] == null) {
			Debug.LogError("BattleData has not been loaded! index = " + memberIndex);
			Debug.Break();
		}
		BattleChar battleChar = Utils.Instantiate<BattleChar>(prefabs[memberIndex]);
		// The team comes from the slot: 0–5 are team 0 and 6–11 are team 1; for example, 7 / 6 =
		// 1.
		battleChar.Initialize(memberIndex / TeamMemberSize, charDB[member[memberIndex]]);
		return battleChar;
	}
	public BattleChar GetBattleCharPrefab(int memberIndex) {
		if (prefabs == null || prefabs[memberIndex] == null) {
			Debug.LogError("BattleData has not been loaded! index = " + memberIndex);
			Debug.Break();
		}
		return prefabs[memberIndex].GetComponent<BattleChar>();
	}
	
	public OnmyoData GetOnmyoData(int teamID) {
		int yan = onmyoDama[teamID].yan;
		if (0 <= yan && yan < onmyoDB.dbYan.Length) {
			return onmyoDB.dbYan[yan];
		} else {
			return null;
		}
	}
	public void ApplyOnmyoBuff(BattleActor target) {
		// A yin index outside dbYin applies no buff; an empty effect name or a name with no
		// matching static method also does nothing.
		if (0 > onmyoDama[target.teamID].yin || onmyoDama[target.teamID].yin >= onmyoDB.dbYin.Length) {
			return;
		}
		OnmyoData onmyo = onmyoDB.dbYin[onmyoDama[target.teamID].yin];
		string funcName = onmyo.effect;
		MethodInfo m = string.IsNullOrEmpty(funcName) ? null : typeof(OnmyoEffects).GetMethod(funcName, BindingFlags.Public | BindingFlags.Static);
		if (m != null) {
			m.Invoke(null, new object[]{ target, onmyo });
		}
	}
	public IEnumerator GetOnmyoAction(int teamID) {
		OnmyoData onmyo = onmyoDB.dbYan[onmyoDama[teamID].yan];
		string funcName = onmyo.effect;
		MethodInfo m = string.IsNullOrEmpty(funcName) ? null : typeof(OnmyoEffects).GetMethod(funcName, BindingFlags.Public | BindingFlags.Static);
		if (m != null) {
			// The effect receives the team id and its data. Its result is returned only if it is
			// an IEnumerator, otherwise null.
			return m.Invoke(null, new object[]{ teamID, onmyo }) as IEnumerator;
		}
		return null;
	}
}
