/*
 * Reads a save file in an older binary format and copies its contents into a SaveInstance.
 * OverrideIfExists decrypts the file with DES, deserializes a SaveFile graph with BinaryFormatter,
 * and then maps the name, volumes, options, parties, onmyo slots, unlocked characters and flag
 * dictionaries onto the new save. Old saves store characters as indexes into oldCharList, which
 * turns them into current character IDs. Initialize runs both in the constructor and before
 * deserialization, so fields added in later versions keep their default values when an older
 * stream lacks them.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.IO;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

using Debug = UnityEngine.Debug;

/// <summary>
/// One stored party slot, where member holds six old character indexes and a negative value marks
/// an empty position.
/// </summary>
[System.Serializable]
class DeckSaveData
{
    bool isEmpty = true;
    public System.DateTime dateTime = default(System.DateTime);
    public int[] member = new int[6];
    public DeckSaveData()
    {

    }
    public bool IsEmpty { get { return isEmpty; } }
    public bool IsDirty { get; private set; }

    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
        // A slot counts as non-empty as soon as any of its six indexes is zero or greater, and a
        // slot whose indexes are all negative keeps isEmpty true.
        for (int i = 0; i < 6; ++i)
        {
            if (member[i] >= 0) {
                isEmpty = false;
                return;
            }
        }
    }
}

[System.Serializable]
class SaveFile {
    /// <summary>
    /// Sets the length of the unlock bit array made by Initialize, though migration reads only the
    /// first oldCharList.Length bits.
    /// </summary>
    const int MAX_CHAR_NUMBER = 256;
    /// <summary>
    /// Sets the number of party slots created by Initialize.
    /// </summary>
    const int DECK_SAVESLOT_SIZE = 10;
    const int ONMYO_PARTS_LENGTH = 32;
    /// <summary>
    /// Migration copies onmyo slots 1 to 10, because onmyoSaveData holds one extra entry at index 0
    /// that is skipped.
    /// </summary>
    const int ONMYO_SLOT_SIZE = 10;

    public int version;

    public string playerName;
    public int winCount;
    public int loseCount;
    public int drawCount;
    System.Collections.BitArray charUnlock;

    DictionaryBit32<short> eventFlags;
    DictionaryBit32<short> chapterFlags;

    DeckSaveData[] partyData;

    public float volumeBGM;
    public float volumeSE;

    System.Collections.BitArray hasScenarioShown;
    DictionaryBit32<short> hasChapterShown;

    public string lastConnectedIP;

    /// <summary>
    /// Fields marked OptionalField may be absent from streams written before the given version, and
    /// they then keep the values set by Initialize.
    /// </summary>
    [OptionalField(VersionAdded = 2)]
    bool useNAT;
    
    [OptionalField(VersionAdded = 2)]
    string masterServerAddr;
    
    [OptionalField(VersionAdded = 2)]
    string natFacilitatorAddr;

    [OptionalField(VersionAdded = 2)]
    bool startWithBirdview;

    [OptionalField(VersionAdded = 2)]
    bool pauseWhenLostFocus;

    [OptionalField(VersionAdded = 3)]
    bool allowSpectateByDefault;
    
    [OptionalField(VersionAdded=4)]
    System.Collections.BitArray hasOnmyoPartsYIN;
    
    [OptionalField(VersionAdded=4)]
    System.Collections.BitArray hasOnmyoPartsYAN;

    [OptionalField(VersionAdded=4)]
    OnmyoDama.Settings[] onmyoSaveData;

    /// <summary>
    /// Joined onto the application data folder path under a fixed subfolder.
    /// </summary>
    static readonly string FileName = "/thbsave.dat";
    /// <summary>
    /// The ASCII bytes of these two strings form the DES key and IV used to decrypt the file.
    /// </summary>
    static readonly string KeyCode64 = "8GhrK0ga";
    static readonly string IVCode64 = "fe7jkaTg";

    /// <summary>
    /// The position in this table is the character index stored in old saves, both in party members
    /// and in charUnlock bits, so entries must not be reordered or removed. Each entry gives a
    /// CharType and a variant number.
    /// </summary>
    static PermanentCharID[] oldCharList = {
        new PermanentCharID(CharType.Reimu  , 0),    //  0: 博麗　霊夢
        new PermanentCharID(CharType.Reimu  , 1),    //  1: 博麗　霊夢
        new PermanentCharID(CharType.Marisa , 0),    //  2: 霧雨　魔理沙
        new PermanentCharID(CharType.Marisa , 1),    //  3: 霧雨　魔理沙
        new PermanentCharID(CharType.Rumia  , 0),    //  4: ルーミア
        new PermanentCharID(CharType.Daiyousei,0),   //  5: 大妖精
        new PermanentCharID(CharType.Cirno  , 0),    //  6: チルノ
        new PermanentCharID(CharType.Cirno  , 1),    //  7: チルノ
        new PermanentCharID(CharType.Meirin , 0),    //  8: 紅　美鈴
        new PermanentCharID(CharType.Meirin , 1),    //  9: 紅　美鈴
        new PermanentCharID(CharType.Koakuma, 0),    // 10: 小悪魔
        new PermanentCharID(CharType.Patchouli,0),   // 11: パチュリー
        new PermanentCharID(CharType.Patchouli,1),   // 12: パチュリー
        new PermanentCharID(CharType.Sakuya , 0),    // 13: 十六夜　咲夜
        new PermanentCharID(CharType.Sakuya , 1),    // 14: 十六夜　咲夜
        new PermanentCharID(CharType.Remilia, 0),    // 15: レミリア
        new PermanentCharID(CharType.Remilia, 1),    // 16: レミリア
        new PermanentCharID(CharType.Frandre, 0),    // 17: フランドール
        new PermanentCharID(CharType.Frandre, 1),    // 18: フランドール
        new PermanentCharID(CharType.Letty  , 0),    // 19: レティ
        new PermanentCharID(CharType.Tyen   , 0),    // 20: 橙
        new PermanentCharID(CharType.Tyen   , 1),    // 21: 橙
        new PermanentCharID(CharType.Alice  , 0),    // 22: アリス
        new PermanentCharID(CharType.Alice  , 1),    // 23: アリス
        new PermanentCharID(CharType.Lilywhite, 0),  // 24: リリーホワイト
        new PermanentCharID(CharType.Runasa , 0),    // 25: ルナサ
        new PermanentCharID(CharType.Meruran, 0),    // 26: メルラン
        new PermanentCharID(CharType.Ririka , 0),    // 27: リリカ
        new PermanentCharID(CharType.Youmu  , 0),    // 28: 魂魄　妖夢
        new PermanentCharID(CharType.Youmu  , 1),    // 29: 魂魄　妖夢
        new PermanentCharID(CharType.Yuyuko , 0),    // 30: 西行寺　幽々子
        new PermanentCharID(CharType.Yuyuko , 1),    // 31: 西行寺　幽々子
        new PermanentCharID(CharType.Ran    , 0),    // 32: 八雲　藍
        new PermanentCharID(CharType.Ran    , 1),    // 33: 八雲　藍
        new PermanentCharID(CharType.Yukari , 0),    // 34: 八雲　紫
        new PermanentCharID(CharType.Yukari , 1),    // 35: 八雲　紫
        new PermanentCharID(CharType.Suika  , 0),    // 36: 伊吹　萃香
        new PermanentCharID(CharType.Udonge , 0),    // 37: 鈴仙
        new PermanentCharID(CharType.Mokou  , 0),    // 38: 妹紅
        new PermanentCharID(CharType.Udonge , 1),    // 39: 鈴仙
        new PermanentCharID(CharType.Mokou  , 1),    // 40: 妹紅
        new PermanentCharID(CharType.Wriggle, 0),    // 41: リグル
        new PermanentCharID(CharType.Mystia , 0),    // 42: ミスティア
        new PermanentCharID(CharType.Keine  , 0),    // 43: 慧音
        new PermanentCharID(CharType.Keine  , 1),    // 44: 慧音
        new PermanentCharID(CharType.Tewi   , 0),    // 45: てゐ
        new PermanentCharID(CharType.Eirin  , 0),    // 46: 永琳
        new PermanentCharID(CharType.Eirin  , 1),    // 47: 永琳
        new PermanentCharID(CharType.Kaguya , 0),    // 48: 輝夜
        new PermanentCharID(CharType.Kaguya , 1),    // 49: 輝夜
        new PermanentCharID(CharType.Ayaya  , 0),    // 50: 文
        new PermanentCharID(CharType.Ayaya  , 1),    // 51: 文
        new PermanentCharID(CharType.Hatate , 0),    // 52: はたて
        new PermanentCharID(CharType.Hatate , 1),    // 53: はたて
        new PermanentCharID(CharType.Medicine, 0),   // 54: メディスン
        new PermanentCharID(CharType.Yuuka  , 0),    // 55: 幽香
        new PermanentCharID(CharType.Yuuka  , 1),    // 56: 幽香
        new PermanentCharID(CharType.Komachi, 0),    // 57: 小町
        new PermanentCharID(CharType.Komachi, 1),    // 58: 小町
        new PermanentCharID(CharType.Eiki   , 0),    // 59: 映姫
        new PermanentCharID(CharType.Eiki   , 1),    // 60: 映姫
        new PermanentCharID(CharType.Reisen , 0),    // 61: レイセン
        new PermanentCharID(CharType.Yorihime,0),    // 62: 依姫
        new PermanentCharID(CharType.Toyohime,0),    // 63: 豊姫
        new PermanentCharID(CharType.Sakuya , 2),    // 64: 十六夜　咲夜
        new PermanentCharID(CharType.Remilia, 2),    // 65: レミリア
        new PermanentCharID(CharType.Letty  , 1),    // 66: レティ
        new PermanentCharID(CharType.Alice  , 2),    // 67: アリス
        new PermanentCharID(CharType.Suika  , 1),    // 68: 伊吹　萃香
        new PermanentCharID(CharType.Nitori , 0),    // 69: 河城　にとり
        new PermanentCharID(CharType.Momiji , 0),    // 70: 椛
	};


	/// <summary>
	/// Returns false when no old file exists or it cannot be decrypted or deserialized, and returns
	/// true after copying its contents into newSaveData.
	/// </summary>
	internal static bool OverrideIfExists(SaveInstance newSaveData)
	{
        var appDataName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Backslashes in Windows paths are turned into forward slashes before the file name is
        // joined on.
        var fileName = appDataName.Replace("\\", "/") + "/JALDADOR" + FileName;
		if (!File.Exists(fileName)) return false;

		SaveFile data = null;
		try {
			using (var fs = File.Open(fileName, FileMode.Open)) {
				var des = new DESCryptoServiceProvider();
				using (var cs = new CryptoStream(fs, des.CreateDecryptor(Encoding.ASCII.GetBytes(KeyCode64), Encoding.ASCII.GetBytes(IVCode64)), CryptoStreamMode.Read)) {
					var binFormatter = new BinaryFormatter();
					data = binFormatter.Deserialize(cs) as SaveFile;
				}
			}
		} catch (System.Exception e) {
            // Any read failure is logged and treated as if no usable file existed.
            Debug.LogError(e);
			Debug.LogError("OldSaveFile is broken.");
			return false;
		}

        newSaveData.player.name = data.playerName;
		// Volumes are rounded up to the next tenth and clamped to 0..1, so 0.43 becomes 0.5 and
		// 1.5 becomes 1.
		newSaveData.volumeBGM = Mathf.Clamp01(Mathf.Ceil(data.volumeBGM * 10) / 10);
        newSaveData.volumeSE = Mathf.Clamp01(Mathf.Ceil(data.volumeSE * 10) / 10);
		newSaveData.autoBirdview = data.startWithBirdview;
		newSaveData.autoPauseBackground = data.pauseWhenLostFocus;
		newSaveData.lastUsedIP = data.lastConnectedIP;

		int partyNo = 0;
        // In demo builds hasParty starts true, so no migrated party becomes the last selected
        // party.
        bool hasParty = false || Version.isDemo;
		foreach(var deck in data.partyData) {
			// Empty slots are skipped without using up a number, so migrated parties are named in
			// order from パーティ 1.
			if (deck.IsEmpty) continue;

			partyNo++;
			var newDeck = new DeckData();
            newDeck.name = "パーティ " + partyNo.ToString();
			
			for(int i=0; i<6; ++i) {
				// A negative index leaves that slot as the empty CharID the DeckData constructor
				// created.
				if (deck.member[i] < 0) continue;
				newDeck.member[i].Apply(oldCharList[deck.member[i]].ToCharDBID());
			}
            newSaveData.savedParty.Add(newDeck);

            // Only the first non-empty party is copied into lastSelectedParty.
            if (!hasParty)
            {
                hasParty = true;
                newSaveData.lastSelectedParty.Apply(newDeck);
            }

		}

        for(var i=0; i<ONMYO_SLOT_SIZE; ++i) {
            // Old slot i+1 feeds new slot i, so entry 0 of onmyoSaveData is never migrated.
            var from = data.onmyoSaveData[i+1];
            // A slot that is null or has YIN or YAN at -1 leaves the new slot unchanged.
            if(from == null || from.YIN == -1 || from.YAN == -1) continue;

            var onmyoDama = new OnmyoDama(from.YIN, from.YAN);
            // New slots start as null, so the first migration creates the object, while an
            // existing one is overwritten through Apply.
            if(newSaveData.onmyoDama[i] == null) {
                newSaveData.onmyoDama[i] = onmyoDama;
            } else {
                newSaveData.onmyoDama[i].Apply(onmyoDama);
            }

            // The first migrated slot becomes the selected one unless a selection already exists.
            if(newSaveData.lastSelectedOnmyoSlot < 0) {
                newSaveData.lastSelectedOnmyoSlot = i;
            }
        }

		for (int i = 0; i < oldCharList.Length; i++)
		{
			// Bit i of charUnlock says whether oldCharList entry i was unlocked.
			if (!data.charUnlock.Get(i)) continue;

            var charID = oldCharList[i];
       		newSaveData.charList.Add(charID.ToCharDBID());
		}
        // These bit arrays and dictionaries are assigned by reference rather than rebuilt, so the
        // new save takes over the objects read from the old file.
        newSaveData.hasOnmyoPartsYIN = data.hasOnmyoPartsYIN;
        newSaveData.hasOnmyoPartsYAN = data.hasOnmyoPartsYAN;
		newSaveData.chapterFlags = data.chapterFlags;
		newSaveData.triggerFlags = data.eventFlags;

		return true;
	}

	static short EventFlagKey(int scenario, int chapter) {
		return (short)(scenario * 100 + chapter);
	}
	
    /// <summary>
    /// Volumes start at 0 and strings start empty, while the bit arrays and flag dictionaries are
    /// created empty with the sizes set by the constants.
    /// </summary>
    void Initialize()
    {
        version = 0;

        winCount = 0;
        loseCount = 0;
        drawCount = 0;

        volumeBGM = 0f;
        volumeSE = 0f;
        
        startWithBirdview = false;
        pauseWhenLostFocus = false;
        
        playerName = string.Empty;
        lastConnectedIP = string.Empty;
        
        charUnlock = new System.Collections.BitArray(MAX_CHAR_NUMBER);
        eventFlags = new DictionaryBit32<short>();
        chapterFlags = new DictionaryBit32<short>();
        
        hasOnmyoPartsYIN = new System.Collections.BitArray(ONMYO_PARTS_LENGTH);
        hasOnmyoPartsYAN = new System.Collections.BitArray(ONMYO_PARTS_LENGTH);

        partyData = Enumerable.Repeat<DeckSaveData>(new DeckSaveData(), DECK_SAVESLOT_SIZE).ToArray();
        onmyoSaveData = Enumerable.Repeat<OnmyoDama.Settings>(new OnmyoDama.Settings(), 1 + ONMYO_SLOT_SIZE).ToArray();
    }
	[OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
        Initialize();
    }
    SaveFile()
    {
        Initialize();
    }
}
