/*
 * Holds the current save: the player, sound and camera options, network endpoints, parties, onmyo
 * slots, unlocked characters and story flags. Initialize sets defaults and runs both from the
 * constructor and before deserialization, so fields missing from a stored stream keep those
 * defaults. Only the constructor adds the starting characters. SaveFile.OverrideIfExists can fill
 * an instance from an older save.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

[System.Serializable]
sealed class SaveInstance {
    const int MaxOnmyoPartsCount = 32;
    public string savedVersion;

    public PlayerData player;
    public float masterVolume;
	public float volumeBGM;
	public float volumeSE;
	public bool autoBirdview;
	public bool alwaysShowMiniMap;
	public bool autoPauseBackground;
    public bool noCameraZoom;
    public int listenPort;
	public string lastUsedIP;

    public string natFacilitatorIP;
    public string masterServerIP;

    public DeckData lastSelectedParty;
    public List<DeckData> savedParty;
    public int lastSelectedOnmyoSlot;
    public OnmyoDama[] onmyoDama;

    public int selectableStage;

    public List<CharID> charList;
    public System.Collections.BitArray hasOnmyoPartsYIN;
    public System.Collections.BitArray hasOnmyoPartsYAN;

    public DictionaryBit32<short> chapterFlags;
    public DictionaryBit32<short> triggerFlags;

    public static short CalcTriggerKey(int scenarioID, int chapterID)
    {
        // Scenario and chapter numbers start at 1 and become a zero-based key, so scenario 2,
        // chapter 3 gives 1*100+2 = 102.
        return (short)((scenarioID - 1) * 100 + (chapterID - 1));
    }

    void Initialize()
    {
        savedVersion = Version.version;
        player = new PlayerData();

        masterVolume = SoundManager.DEFAULT_MASTER_VOLUNE;
        volumeBGM = SoundManager.DEFAULT_VOLUME_BGM;
        volumeSE = SoundManager.DEFAULT_VOLUME_SE;

        autoBirdview = false;
        alwaysShowMiniMap = false;
        listenPort = 10800;
        lastUsedIP = string.Empty;

        // Both endpoints share one host and differ only in port.
        natFacilitatorIP = "203.0.113.10:" + 25264;
        masterServerIP = "203.0.113.10:" + 25263;

        lastSelectedParty = new DeckData();
        savedParty = new List<DeckData>();

        // A value of -1 means no onmyo slot is selected yet, and every slot starts as null.
        lastSelectedOnmyoSlot = -1;
        onmyoDama = new OnmyoDama[SaveData.OnmyoDamaCount];

        selectableStage = 1;

        charList = new List<CharID>();
        hasOnmyoPartsYIN = new System.Collections.BitArray(MaxOnmyoPartsCount);
        hasOnmyoPartsYAN = new System.Collections.BitArray(MaxOnmyoPartsCount);

        chapterFlags = new DictionaryBit32<short>();
        triggerFlags = new DictionaryBit32<short>();
    }
    [OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
        Initialize();
    }
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {

    }
    public SaveInstance()
    {
        Initialize();

        // A new save starts with Reimu and Marisa unlocked and placed in party slots 2 and 3, with
        // the flag at key 0, bit 0 already set.
        charList.Add(new CharID(CharType.Reimu, 0));
        charList.Add(new CharID(CharType.Marisa, 0));
        lastSelectedParty.member[2].type = CharType.Reimu;
        lastSelectedParty.member[3].type = CharType.Marisa;
        chapterFlags[0, 0] = true;

    }
}
