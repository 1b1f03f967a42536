/*
 * Exercises SaveData through the Config menu, direct calls and hand-built old saves, checking each
 * value after Restart, which resets the engine and reads the file back. The old-save tests build
 * an instance of the assembly's nonpublic SaveFile type by reflection, fill its fields and write
 * it with WriteOld, which deletes the current save so that Load can find only the old one. Load
 * then returns false and sets isOverrided, and the Logo screen clears that flag once it has
 * applied the carried-over unlocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The save file and the Config screen: what is saved survives a restart; an old save is carried over.</summary>
public class SaveTests : GameTest
{
	/// <summary>Quits and starts again: a fresh engine, the save read back from its file.</summary>
	static void Restart()
	{
		// Reset comes first so no in-memory state survives, and every value asserted afterwards
		// can only have come from the file.
		Engine.Reset();
		SaveData.Load();
	}

	[Fact]
	public void ConfigDecideKeepsTheNameAndVolumesAcrossARestart()
	{
		Load("Config");
		Run(0.1f);
		Do("type ConfigMenu.playerName Marisa");
		Do("send ConfigMenu.ChangeVolumeMaster 0.8");
		Do("send ConfigMenu.ChangeVolumeBGM 0.6");
		Do("send ConfigMenu.ChangeBirdview true");
		Do("send ConfigMenu.Decide");
		// Decide applies the master volume to SoundManager at once, before any restart.
		Assert.Equal(0.8f, SoundManager.masterVolume);
		Restart();
		Assert.Equal("Marisa", SaveData.playerName);
		Assert.Equal(0.8f, SaveData.masterVolume);
		Assert.Equal(0.6f, SaveData.volumeBGM);
		Assert.True(SaveData.autoBirdview);
		Load("Config");
		Run(0.1f);
		// Reopening Config pushes the saved BGM volume back into SoundManager and the saved name
		// into the name field.
		Assert.Equal(0.6f, SoundManager.volumeBGM);
		Assert.Equal("Marisa", UnityEngine.Object.FindObjectOfType<ConfigMenu>().playerName.value);
	}

	[Fact]
	public void ConfigBackAsksFirstAndLeavesTheSavedValues()
	{
		Load("Config");
		Run(0.1f);
		Do("send ConfigMenu.ChangeVolumeSE 0.1");
		Do("send ConfigMenu.Back");
		// Back with unsaved changes asks for confirmation, and until it is answered the live SE
		// volume is still the edited 0.1.
		Assert.True(Shows("変更内容を保存せずに戻りますか？"));
		Assert.Equal(0.1f, SoundManager.volumeSE);
		Do("press ＯＫ");
		// Confirming drops the edit and puts SE back to 0.5, the saved value, and the restart
		// shows that 0.1 was never written.
		Assert.Equal(0.5f, SoundManager.volumeSE);
		Restart();
		Assert.Equal(0.5f, SaveData.volumeSE);
	}

	[Fact]
	public void DecksOnmyoSlotsAndChaptersAreReadBackAfterARestart()
	{
		var deck = new DeckData { name = "A" };
		deck.member[0] = new CharID(CharType.Cirno, 1);
		SaveData.SaveParty(deck);
		// The second constructor argument is read back as yan, so slot 3 must hold 5 after the
		// restart.
		SaveData.SetOnmyoDama(3, new OnmyoDama(2, 5));
		// Unlocking chapter 4 of part 1 also opens party building, while chapter 5 stays locked.
		SaveData.UnlockChapter(1, 4, true);
		SaveData.Save();
		Restart();
		Assert.Equal(1, SaveData.savedPartyCount);
		Assert.Equal(new CharID(CharType.Cirno, 1), SaveData.GetSavedParty(0).member[0]);
		// CompareTo returning true means the read-back deck matches the saved one in full, not
		// only its first member.
		Assert.True(SaveData.GetSavedParty(0).CompareTo(deck));
		Assert.Equal(5, SaveData.GetOnmyoDama(3).yan);
		Assert.True(SaveData.IsChapterUnlocked(1, 4));
		Assert.True(SaveData.IsPartyBuildUnlocked());
		Assert.False(SaveData.IsChapterUnlocked(1, 5));
	}

	[Fact]
	public void ACorruptSaveStartsWithDefaults()
	{
		SaveData.playerName = "Alice";
		SaveData.Save();
		// Thirty-two ASCII bytes that are not a save replace the file, so Load must return false
		// and fall back to defaults instead of keeping the earlier in-memory name.
		File.WriteAllBytes(SaveData.filePath, Encoding.ASCII.GetBytes("not a save file, only 32 bytes.."));
		Assert.False(SaveData.Load());
		Assert.Equal("", SaveData.playerName);
		// The defaults are an empty name, a BGM volume of 0.3 and a last-selected party whose
		// third member has type Reimu.
		Assert.Equal(0.3f, SaveData.volumeBGM);
		Assert.Equal(CharType.Reimu, SaveData.lastSelectedParty.member[2].type);
	}

	[Fact]
	public void AnOldSaveIsCarriedOverAndTheLogoAppliesItsUnlocksOnce()
	{
		var type = typeof(SaveData).Assembly.GetType("SaveFile");
		// The flags cover static and instance, public and nonpublic members, because the fields
		// and EventFlagKey differ in visibility.
		var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		var old = Activator.CreateInstance(type, true);
		type.GetField("playerName").SetValue(old, "Reimu");
		type.GetField("volumeBGM").SetValue(old, 0.55f);
		type.GetField("startWithBirdview", flags).SetValue(old, true);
		((System.Collections.BitArray)type.GetField("charUnlock", flags).GetValue(old)).Set(6, true);
		var party = (Array)type.GetField("partyData", flags).GetValue(old);
		var deck = Activator.CreateInstance(party.GetType().GetElementType());
		deck.GetType().GetField("member").SetValue(deck, new[] { 0, 2, 6, 8, 13, 15 });
		party.SetValue(deck, 0);
		// EventFlagKey(2, 1) gives the short key into the old save's event-flag table, and the
		// flag at that key and index 0 is then set.
		var key = (short)type.GetMethod("EventFlagKey", flags).Invoke(null, new object[] { 2, 1 });
		var events = type.GetField("eventFlags", flags).GetValue(old);
		events.GetType().GetProperty("Item").SetValue(events, true, new object[] { key, 0 });
		WriteOld(type, old);

		// Load returns false for a carried-over save, and isOverrided is what marks the
		// carry-over.
		Assert.False(SaveData.Load());
		Assert.True(SaveData.isOverrided);
		Assert.Equal("Reimu", SaveData.playerName);
		// The stored 0.55 is expected back as 0.6, so the carry-over does not copy the volume
		// exactly.
		Assert.Equal(0.6f, SaveData.volumeBGM);
		Assert.True(SaveData.autoBirdview);
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Cirno, 0)));
		Assert.Equal(CharType.Cirno, SaveData.GetSavedParty(0).member[2].type);

		Load("Logo");
		// The Logo shows the pending unlocks one dialog at a time, each OK moves on to the next,
		// and after the last one the game goes to Title.
		Assert.True(RunUntil(() => Shows("博麗霊夢★★が使用可能になりました。"), 5f));
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Reimu, 2)));
		Do("press ＯＫ");
		Assert.True(RunUntil(() => Shows("霧雨魔理沙★★が使用可能になりました。"), 2f));
		Do("press ＯＫ");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Title", 5f));
		// Once the Logo has run, isOverrided is false, and the restart shows the unlock was saved,
		// so it is applied only once.
		Assert.False(SaveData.isOverrided);
		Restart();
		Assert.True(SaveData.IsCharUnlocked(new CharID(CharType.Marisa, 2)));
	}

	[Fact]
	public void ASaveThatCannotBeOpenedStartsWithDefaultsAndClearingAnEmptyOnmyoSlotKeepsUnsavedChanges()
	{
		SaveData.playerName = "Alice";
		SaveData.Save();
		// Another program holds the file open, as a second copy of the game reading it would.
		using (File.OpenRead(SaveData.filePath))
			Assert.False(SaveData.Load());
		Assert.Equal("", SaveData.playerName);

		SaveData.volumeSE = 0.1f;
		// Clearing slot 5, which holds nothing, must not discard the unsaved SE volume set just
		// before it.
		SaveData.SetOnmyoDama(5, null);
		SaveData.Save();
		Restart();
		Assert.Equal(0.1f, SaveData.volumeSE);
	}

	[Fact]
	public void AnOldSaveWithAHalfFilledDeckIsCarriedOverWithTheEmptySlotsLeftEmpty()
	{
		var type = typeof(SaveData).Assembly.GetType("SaveFile");
		var old = Activator.CreateInstance(type, true);
		var party = (Array)type.GetField("partyData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(old);
		var deck = Activator.CreateInstance(party.GetType().GetElementType());
		// A value of -1 marks an empty slot: 0 and 2 come back as Reimu 0 and Marisa 0, and each
		// -1 comes back as None 0.
		deck.GetType().GetField("member").SetValue(deck, new[] { 0, 2, -1, -1, -1, -1 });
		party.SetValue(deck, 0);
		WriteOld(type, old);

		Assert.False(SaveData.Load());
		Assert.True(SaveData.isOverrided);
		Assert.Equal(new[] { "Reimu 0", "Marisa 0", "None 0", "None 0", "None 0", "None 0" },
			SaveData.GetSavedParty(0).member.Select(id => id.ToString()));
	}

	/// <summary>Writes the old save as SaveFile's own loader reads it: BinaryFormatter inside DES with its key.</summary>
	static void WriteOld(Type type, object old)
	{
		var flags = BindingFlags.Static | BindingFlags.NonPublic;
		// The key and IV are SaveFile's own private constants taken as ASCII bytes, so the file
		// written here decrypts with its loader.
		var key = Encoding.ASCII.GetBytes((string)type.GetField("KeyCode64", flags).GetValue(null));
		var iv = Encoding.ASCII.GetBytes((string)type.GetField("IVCode64", flags).GetValue(null));
		// FileName is appended to the save directory as it is, with no separator added.
		var path = Path.GetDirectoryName(SaveData.filePath) + (string)type.GetField("FileName", flags).GetValue(null);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		// The current save is removed so that Load finds only the old file.
		File.Delete(SaveData.filePath);
		// The nested usings dispose the CryptoStream first, which writes its final block before
		// the file is closed.
		using (var fs = File.Create(path))
		using (var cs = new CryptoStream(fs, DES.Create().CreateEncryptor(key, iv), CryptoStreamMode.Write))
			new BinaryFormatter().Serialize(cs, old);
	}
}
