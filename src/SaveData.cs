/*
 * Keeps the game's persistent state in one serialized SaveInstance and exposes it through static
 * properties and methods. The state is read from and written to an encrypted file in the user's
 * application-data folder. The static constructor loads the file before any accessor can run, so
 * every member can assume instance is set. Mutators mark the data dirty only when a value actually
 * changes, and Save writes the file only while that flag is set. Stage, character, chapter and
 * achievement unlocks are kept as a bit mask, a list and flag collections, and demo builds narrow
 * them further at query time.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Environment = System.Environment;
using Application = UnityEngine.Application;

public static class SaveData
{
	public const int OnmyoDamaCount = 10;
	
	private const string FileName = "gstsav.dat";
	private const string KeyCode64 = "<DESKEY>";
	private const string IVCode64 = "<DES_IV>";
	
	/// <summary>
	/// A stage's position in this list is its bit in instance.selectableStage, and both
	/// IsStageSelectable and UnlockStage find it with Array.IndexOf. Inserting or reordering
	/// entries changes which saved bits belong to which stage. Demo builds allow only the first
	/// four entries.
	/// </summary>
	public static readonly string[] BattleSceneNameList = {
		"Hakurei", "FoggyLake", "Koumakan", "Koumakan Hall", "Alice House",
		"Hakugyoku Stair", "Hakugyoku Ro", "Sunflower", "Bamboo", "Eientei",
		"Moon", "MountainFall", "Moriya", "Uchouten", "Subterrane",
		"Old Urban", "Chireiden Hall"
	};
	
	/// <summary>
	/// Built from chapterFlags once, when the class initializes. WasChapterUnlocked reads it and
	/// ObsoleteChapter writes it. Save serializes only instance, so these marks last for the
	/// current run only.
	/// </summary>
	private static DictionaryBit32<short> clearedChapters;
	public static bool isOverrided = false;
	private static SaveInstance instance;
	
	/// <summary>
	/// Load must run before the clearedChapters setup because Load is what assigns instance, whose
	/// chapterFlags seed that collection.
	/// </summary>
	static SaveData()
	{
		Application.targetFrameRate = 60;
		
		Load();
		clearedChapters = new DictionaryBit32<short>();
		clearedChapters.Apply(instance.chapterFlags);
	}
	
	public static string filePath {
		get {
			// Takes the roaming application-data folder, turns backslashes into forward slashes,
			// and appends a fixed subfolder and the file name. Load and Save both derive the
			// directory from this path.
			var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			return path.Replace("\\", "/") + "/JALDADOR/" + FileName;
		}
	}
	
	public static bool isDirty {
		get;
		private set;
	}
	
	/// <summary>
	/// Returns true only when an existing file was decrypted and deserialized and is not from a
	/// beta build. Every other path installs a new SaveInstance and sets isDirty, so the next Save
	/// writes the defaults.
	/// </summary>
	public static bool Load()
	{
		isDirty = false;
		
		var fullPath = filePath;
		var dir = Path.GetDirectoryName(fullPath);
		// Captured before the directory is created, so the code below can tell a first run with no
		// save folder from a folder that exists but lacks the file.
		bool dirExists = Directory.Exists(dir);
		
		if (!dirExists)
			Directory.CreateDirectory(dir);
		
		if (!File.Exists(fullPath)) {
			JALDADOR.Utils.Log("No SaveData exists.");
			instance = new SaveInstance();
			isDirty = true;
			
			if (dirExists)
				isOverrided = SaveFile.OverrideIfExists(instance);
			
			return false;
		}
		
		try {
			using (var fs = File.Open(fullPath, FileMode.Open)) {
				var des = new System.Security.Cryptography.DESCryptoServiceProvider();
				using (var stream = new System.Security.Cryptography.CryptoStream(fs, des.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(KeyCode64), System.Text.Encoding.ASCII.GetBytes(IVCode64)), System.Security.Cryptography.CryptoStreamMode.Read)) {
					var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					instance = formatter.Deserialize(stream) as SaveInstance;
				}
			}
		} catch (Exception e) when (e is System.Runtime.Serialization.SerializationException || e is IOException || e is UnauthorizedAccessException || e is System.Security.Cryptography.CryptographicException) {
			// Only serialization, IO, access and cryptographic failures are treated as a broken
			// file. Any other exception propagates out of Load, and so out of the static
			// constructor.
			Debug.LogError("SaveData is broken.");
			
			instance = new SaveInstance();
			isDirty = true;
			
			return false;
		}
		
		// Data saved by a beta build is discarded the same way as a missing file, including the
		// call to SaveFile.OverrideIfExists.
		if (Version.IsBeta(instance.savedVersion)) {
			Debug.LogError("SaveData is broken.");
			
			instance = new SaveInstance();
			isDirty = true;
			
			if (dirExists)
				isOverrided = SaveFile.OverrideIfExists(instance);
			
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Writes only when something changed since the last Load or Save. FileMode.Create truncates
	/// any existing file. Disposing the inner CryptoStream first writes the final padded block
	/// before the file stream closes. isDirty is cleared only after both usings finish, so a throw
	/// leaves the data dirty for a later attempt.
	/// </summary>
	public static void Save()
	{
		if (!isDirty)
			return;
		
		var fullPath = filePath;
		var dir = Path.GetDirectoryName(fullPath);
		
		if (!Directory.Exists(dir))
			Directory.CreateDirectory(dir);
		
		using (var fs = File.Open(fullPath, FileMode.Create)) {
			var des = new System.Security.Cryptography.DESCryptoServiceProvider();
			using (var stream = new System.Security.Cryptography.CryptoStream(fs, des.CreateEncryptor(System.Text.Encoding.ASCII.GetBytes(KeyCode64), System.Text.Encoding.ASCII.GetBytes(IVCode64)), System.Security.Cryptography.CryptoStreamMode.Write)) {
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(stream, instance);
			}
		}
		
		isDirty = false;
	}
	
	public static void Reset()
	{
		isDirty = true;
		
		// Only bit 0 is set, so the first entry of BattleSceneNameList is the one selectable
		// stage.
		instance.selectableStage = 1;
		
		foreach (var chara in instance.lastSelectedParty.member) {
			chara.type = CharType.None;
			chara.rank = 0;
		}
		instance.lastSelectedParty.member[2].type = CharType.Reimu;
		instance.lastSelectedParty.member[3].type = CharType.Marisa;
		
		// -1 means no ball is selected. The new array holds OnmyoDamaCount empty slots;
		// SetOnmyoDama or UnlockOnmyoDama choose a selection once a slot is filled.
		instance.lastSelectedOnmyoSlot = -1;
		instance.onmyoDama = new OnmyoDama[OnmyoDamaCount];
		
		instance.hasOnmyoPartsYIN.SetAll(false);
		instance.hasOnmyoPartsYAN.SetAll(false);
		
		instance.charList.Clear();
		instance.charList.Add(new CharID(CharType.Reimu, 0));
		instance.charList.Add(new CharID(CharType.Marisa, 0));
		
		instance.chapterFlags.Clear();
		instance.chapterFlags[0, 0] = true;
		
		instance.triggerFlags.Clear();
	}
	
	public static void Unlock(CharDB charDB, EventDB eventDB)
	{
		isDirty = true;
		
		// All 32 bits are set, so every list index passes IsStageSelectable, subject to the demo
		// limit.
		instance.selectableStage = -1;
		instance.lastSelectedOnmyoSlot = 0;
		
		// とりあえず6つの陰陽玉をアンロック
		for (int i = 0; i < 6; i++) {
			// Only empty slots among the first six are filled, each with equal yin and yan (slot 3
			// gets OnmyoDama(3, 3)). Balls the player already built are kept.
			if (instance.onmyoDama[i] == null)
				instance.onmyoDama[i] = new OnmyoDama(i, i);
		}
		
		instance.hasOnmyoPartsYIN.SetAll(true);
		instance.hasOnmyoPartsYAN.SetAll(true);
		
		// Except drops IDs already in charList, so repeated calls do not grow the list.
		if (charDB != null)
			instance.charList.AddRange(charDB.allPlayableChar.Select(s => s.charID).Except(instance.charList));
		
		if (eventDB != null) {
			for (int i = 0; i < eventDB.db.Length; i++) {
				var scenario = eventDB.db[i].chapters;
				
				for (int j = 0; j < scenario.Length; j++) {
					// The loop indices are 0-based for chapterFlags, but the ID helpers take
					// 1-based scenario and chapter numbers, hence i + 1 and j + 1. Trigger indices
					// run from 0 to the achievement count minus one, matching the triggerID - 1
					// used by OpenAchivement.
					instance.chapterFlags[(short)i, j] = true;
					
					foreach (var idx in Enumerable.Range(0, eventDB.GetAchivementCount(i + 1, j + 1))) {
						instance.triggerFlags[SaveInstance.CalcTriggerKey(i + 1, j + 1), idx] = true;
					}
				}
			}
		}
	}
	
	// プレイヤー名
	public static string playerGUID {
		get { return instance.player.guid; }
	}
	
	/// <summary>
	/// Rejects null, empty, and strings made only of ASCII spaces and full-width spaces. For two
	/// spaces the count 2 reaches the length 2, so the name fails. Tabs and other whitespace are
	/// not counted.
	/// </summary>
	public static bool ValidatePlayerName(string text)
	{
		if (string.IsNullOrEmpty(text))
			return false;
		
		// スペースのみの文字列は不許可
		if (text.Count(c => c == ' ' || c == '　') >= text.Length)
			return false;
		
		return true;
	}
	
	public static string playerName {
		get { return instance.player.name; }
		// Invalid names are ignored without notice. Valid ones are cut to
		// PlayerData.PlayerNameLength characters, and only a real change marks the data dirty.
		set {
			if (!ValidatePlayerName(value))
				return;
			
			if (value.Length > PlayerData.PlayerNameLength)
				value = value.Substring(0, PlayerData.PlayerNameLength);
			
			if (instance.player.name != value) {
				instance.player.name = value;
				isDirty = true;
			}
		}
	}
	
	// プレイヤーチーム名
	public static string teamName {
		get { return instance.player.teamName + (Version.isDemo ? "*" : string.Empty); }
	}
	
	// サウンド音量
	public static float masterVolume {
		// These setters only store the value and mark it dirty; they do not change any playing
		// volume.
		get { return instance.masterVolume; }
		set {
			if (instance.masterVolume != value) {
				instance.masterVolume = value;
				isDirty = true;
			}
		}
	}
	
	public static float volumeBGM {
		get { return instance.volumeBGM; }
		set {
			if (instance.volumeBGM != value) {
				instance.volumeBGM = value;
				isDirty = true;
			}
		}
	}
	
	public static float volumeSE {
		get { return instance.volumeSE; }
		set {
			if (instance.volumeSE != value) {
				instance.volumeSE = value;
				isDirty = true;
			}
		}
	}
	
	// ゲーム設定
	public static bool autoBirdview {
		get { return instance.autoBirdview; }
		set {
			if (instance.autoBirdview != value) {
				instance.autoBirdview = value;
				isDirty = true;
			}
		}
	}
	
	public static bool alwaysShowMiniMap {
		get { return instance.alwaysShowMiniMap; }
		set {
			if (instance.alwaysShowMiniMap != value) {
				instance.alwaysShowMiniMap = value;
				isDirty = true;
			}
		}
	}
	
	public static bool autoPauseBackground {
		get { return instance.autoPauseBackground; }
		set {
			if (instance.autoPauseBackground != value) {
				instance.autoPauseBackground = value;
				isDirty = true;
			}
		}
	}
	
	public static bool noCameraZoom {
		get { return instance.noCameraZoom; }
		set {
			if (instance.noCameraZoom != value) {
				instance.noCameraZoom = value;
				isDirty = true;
			}
		}
	}
	
	// マルチプレイ用設定
	public static int listenPort {
		get { return instance.listenPort; }
		set {
			if (instance.listenPort != value) {
				instance.listenPort = value;
				isDirty = true;
			}
		}
	}
	
	public static string lastUsedIP {
		get { return instance.lastUsedIP; }
		set {
			if (instance.lastUsedIP != value) {
				if (value == null)
					instance.lastUsedIP = string.Empty;
				else
					instance.lastUsedIP = value;
				isDirty = true;
			}
		}
	}
	
	public static string natFacilitatorIP {
		get { return instance.natFacilitatorIP; }
		set {
			if (instance.natFacilitatorIP != value) {
				// A null or empty value is replaced by a fixed default endpoint rather than
				// stored, and the data is marked dirty either way.
				if (string.IsNullOrEmpty(value))
					instance.natFacilitatorIP = "203.0.113.152:25264";
				else
					instance.natFacilitatorIP = value;
				
				isDirty = true;
			}
		}
	}
	
	public static string masterServerIP {
		get { return instance.masterServerIP; }
		set {
			if (instance.masterServerIP != value) {
				if (string.IsNullOrEmpty(value))
					instance.masterServerIP = "203.0.113.152:25263";
				else
					instance.masterServerIP = value;
				
				isDirty = true;
			}
		}
	}
	
	// 編成データ
	public static DeckData lastSelectedParty {
		// The getter hands out Clone() of the stored party. The setter writes into the stored
		// object through Apply, and only when CompareTo reports a difference.
		get { return instance.lastSelectedParty.Clone(); }
		set {
			if (!instance.lastSelectedParty.CompareTo(value)) {
				instance.lastSelectedParty.Apply(value);
				isDirty = true;
			}
		}
	}
	
	public static int savedPartyCount {
		get { return instance.savedParty.Count; }
	}
	
	public static DeckData GetSavedParty(int index)
	{
		return instance.savedParty[index].Clone();
	}
	
	/// <summary>
	/// Returns the first stored party whose members equal data's members position by position, or
	/// null. The loop length comes from the stored party, and the same indices are used on
	/// data.member.
	/// </summary>
	public static DeckData FindSavedParty(DeckData data)
	{
		if (data == null)
			return null;
		
		return instance.savedParty.Find(saved =>
			{
				for (int i = 0; i < saved.member.Length; i++) {
					if (!saved.member[i].Equals(data.member[i]))
						return false;
				}
				
				return true;
			});
	}
	
	public static void DeleteSavedParty(DeckData data)
	{
		if (data == null)
			return;
		
		var found = FindSavedParty(data);
		
		if (found == null)
			return;
		
		instance.savedParty.Remove(found);
		isDirty = true;
	}
	
	/// <summary>
	/// Overwrites an existing entry through Apply. Because it uses the List indexer, an index past
	/// the end throws instead of appending; the single-argument overload appends.
	/// </summary>
	public static void SaveParty(int index, DeckData data)
	{
		if (data == null)
			return;
		
		instance.savedParty[index].Apply(data);
		isDirty = true;
	}
	
	public static void SaveParty(DeckData data)
	{
		if (data == null)
			return;
		
		instance.savedParty.Add(data.Clone());
		isDirty = true;
	}
	
	// 陰陽玉データ
	public static int SearchEmptyOnmyoSlot()
	{
		for(int i = 0; i < OnmyoDamaCount; i++) {
			if (instance.onmyoDama[i] == null)
				return i;
		}
		
		return -1;
	}
	
	/// <summary>
	/// Finds the next occupied slot after the selected one, wrapping around and skipping the
	/// selected slot itself. With the selection at 8 it checks 9, then 0 through 7, and returns -1
	/// if none of them is occupied.
	/// </summary>
	public static int SearchAvairableOnmyoSlot()
	{
		var start = instance.lastSelectedOnmyoSlot;
		
		for(int i = 1; i < OnmyoDamaCount; i++) {
			var index = (start + i) % OnmyoDamaCount;
			
			if (instance.onmyoDama[index] != null)
				return index;
		}
		
		return -1;
	}
	
	public static int lastSelectedOnmyoSlot {
		get { return instance.lastSelectedOnmyoSlot; }
		set {
			if (value < 0 || OnmyoDamaCount <= value || instance.onmyoDama[value] == null) {
				Debug.LogError("Invalid OnmyoDama index.(" + value + ")");
				return;
			}
			
			if (instance.lastSelectedOnmyoSlot != value) {
				instance.lastSelectedOnmyoSlot = value;
				isDirty = true;
			}
		}
	}
	
	public static OnmyoDama GetOnmyoDama(int slotIndex)
	{
		if (slotIndex < 0 || OnmyoDamaCount <= slotIndex) {
			Debug.LogError("Invalid OnmyoDama index.(" + slotIndex + ")");
			return null;
		}
		
		if (instance.onmyoDama[slotIndex] == null)
			return null;
		
		return instance.onmyoDama[slotIndex].Clone();
	}
	
	public static void SetOnmyoDama(int slotIndex, OnmyoDama data)
	{
		if (slotIndex < 0 || OnmyoDamaCount <= slotIndex) {
			Debug.LogError("Invalid OnmyoDama index.(" + slotIndex + ")");
			return;
		}
		
		var target = instance.onmyoDama[slotIndex];
		
		if (data == null) {
			isDirty |= (target != null);
			instance.onmyoDama[slotIndex] = null;
			
			// If the removed ball was the selected one, the selection moves to the next occupied
			// slot, or to -1 when none remain.
			if (target != null && instance.lastSelectedOnmyoSlot == slotIndex) {
				instance.lastSelectedOnmyoSlot = SearchAvairableOnmyoSlot();
				isDirty = true;
			}
			
			return;
		} else isDirty = true;
		
		// An empty slot gets a new OnmyoDama built from data's yin and yan, so the caller's object
		// is never stored. An occupied slot is updated only when either value differs. The first
		// ball placed while nothing is selected becomes the selection.
		if (target == null) instance.onmyoDama[slotIndex] = new OnmyoDama(data.yin, data.yan);
		else if (target.yin != data.yin || target.yan != data.yan) target.Apply(data);
		
		if (instance.lastSelectedOnmyoSlot < 0)
			instance.lastSelectedOnmyoSlot = slotIndex;
	}

	// 編成画面アンロック判定
	public static bool IsPartyBuildUnlocked()
	{
		return IsChapterUnlocked(1, 4);
	}
	
	public static bool IsOnmyoBuildUnlocked()
	{
		return !Version.isDemo && IsChapterUnlocked(4, 2);
	}
	
	public static bool IsChallengeModeUnlocked()
	{
		return !Version.isDemo && IsChapterUnlocked(6, 5);
	}
	
	// ステージアンロック判定
	public static bool IsStageSelectable(string sceneName)
	{
		if (sceneName == StageData.Random.sceneName)
			return true;
		
		var index = Array.IndexOf(BattleSceneNameList, sceneName);
		
		// In the demo only indices 0 to 3 pass, e.g. Koumakan Hall (3) but not Alice House (4). An
		// unknown name gives -1, passes this check, and is rejected just below.
		if (Version.isDemo && 3 < index)
			return false;
		
		if (index < 0)
			return false;
		
		// Tests the stage's bit. With the Reset value 1 only Hakurei (index 0) passes; with
		// Unlock's -1 every listed stage does.
		return (instance.selectableStage & (1 << index)) != 0;
	}

	public static void UnlockStage(string sceneName, bool unlock)
	{
		var index = Array.IndexOf(BattleSceneNameList, sceneName);
		
		if (index < 0)
			return;
		
		var flag = 1 << index;
		
		if (unlock) {
			if ((instance.selectableStage & flag) == 0) {
				instance.selectableStage |= (1 << index);
				isDirty = true;
			}
		} else {
			if ((instance.selectableStage & flag) != 0) {
				// XOR runs only after the bit was confirmed set, so here it clears it.
				instance.selectableStage ^= (1 << index);
				isDirty = true;
			}
		}
	}

	// キャラアンロック判定
	public static bool IsCharUnlocked(CharID id)
	{
		if (Version.isDemo && 11 < (int)id.type)
			return false;
		
		if (!id.isPlayable)
			return false;
		
		return instance.charList.Contains(id);
	}
	
	public static void UnlockChar(CharID id, bool unlock)
	{
		if (!id.isPlayable)
			return;
		
		if (unlock) {
			if (!IsCharUnlocked(id)) {
				instance.charList.Add(id);
				isDirty = true;
			}
		} else {
			if (IsCharUnlocked(id)) {
				instance.charList.Remove(id);
				isDirty = true;
			}
		}
	}

	// 陰陽玉アンロック判定
	public static bool IsOnmyoDamaUnlocked(int yinYan, int index)
	{
		if (Version.isDemo)
			return false;
		
		if (yinYan == 0)
			return instance.hasOnmyoPartsYIN[index];
		
		return instance.hasOnmyoPartsYAN[index];
	}
	
	public static void UnlockOnmyoDama(int yinYan, int index, bool unlock)
	{
		if (IsOnmyoDamaUnlocked(yinYan, index) == unlock)
			return;
		
		if (yinYan == 0)
			instance.hasOnmyoPartsYIN[index] = unlock;
		else
			instance.hasOnmyoPartsYAN[index] = unlock;
		
		// Unlocking a part at index 0 while nothing is selected and slot 0 is empty puts
		// OnmyoDama(0, 0) in slot 0 and selects it.
		if (index == 0 && instance.lastSelectedOnmyoSlot < 0 && instance.onmyoDama[0] == null) {
			instance.lastSelectedOnmyoSlot = 0;
			instance.onmyoDama[0] = new OnmyoDama(0, 0);
		}
		
		isDirty = true;
	}
	
	// シナリオアンロック状況取得
	public static bool IsScenarioUnlocked(int scenarioID)
	{
		// Scenario IDs are 1-based while chapterFlags keys are 0-based shorts. A scenario counts
		// as unlocked when its first chapter flag is set.
		if (Version.isDemo && 1 < scenarioID)
			return false;
		
		var index = (short)(scenarioID - 1);
		return instance.chapterFlags[index, 0];
	}

	public static bool IsChapterUnlocked(int scenarioID, int chapterID)
	{
		if (Version.isDemo && 1 < scenarioID)
			return false;
		
		var index = (short)(scenarioID - 1);
		return instance.chapterFlags[index, chapterID - 1];
	}

	public static void UnlockChapter(int scenarioID, int chapterID, bool unlock)
	{
		var index = (short)(scenarioID - 1);
		instance.chapterFlags[index, chapterID - 1] = unlock;
		// SaveData becomes dirty only when the flag collection reports itself dirty after the
		// write.
		isDirty |= instance.chapterFlags.isDirty;
	}

	public static bool WasChapterUnlocked(int scenarioID, int chapterID)
	{
		if (Version.isDemo && 1 < scenarioID)
			return false;
		
		var index = (short)(scenarioID - 1);
		return clearedChapters[index, chapterID - 1];
	}

	public static void ObsoleteChapter(int scenarioID, int chapterID)
	{
		var index = (short)(scenarioID - 1);
		// Marks the chapter in clearedChapters only; instance and isDirty are untouched, so Save
		// does not record it.
		clearedChapters[index, chapterID - 1] = true;
	}

	// 実績開錠確認
	public static bool IsAchivementOpen(int scenarioID, int chapterID, int triggerID)
	{
		// CalcTriggerKey turns the scenario and chapter IDs into a key, and the 1-based triggerID
		// becomes a 0-based index. OpenAchivement and Unlock use the same mapping.
		var key = SaveInstance.CalcTriggerKey(scenarioID, chapterID);
		return instance.triggerFlags[key, triggerID - 1];
	}

	// 実績開錠
	public static void OpenAchivement(int scenarioID, int chapterID, int triggerID, bool open)
	{
		var key = SaveInstance.CalcTriggerKey(scenarioID, chapterID);
		instance.triggerFlags[key, triggerID - 1] = open;
		isDirty |= instance.triggerFlags.isDirty;
	}
}
