/// <summary>
/// 種族コード (1 ～ 11 は旧セーブの並び、1000 以上はプレイヤーが使えない)
/// </summary>
public enum CharType
{
	None = 0,
	/// <summary>
	/// Values count up from None, so Reimu is 1; new entries belong at the end, since inserting one
	/// renumbers every later value.
	/// </summary>
	Reimu, Marisa, Rumia, Daiyousei, Cirno, Meirin, Koakuma, Patchouli, Sakuya, Remilia, Frandre,
	Letty, Tyen, Alice, Lilywhite, Runasa, Meruran, Ririka, Youmu, Yuyuko, Ran, Yukari, Suika,
	Udonge, Mokou, Wriggle, Mystia, Keine, Tewi, Eirin, Kaguya, Ayaya, Hatate, Medicine, Yuuka,
	Komachi, Eiki, Reisen, Yorihime, Toyohime, Nitori, Momiji, Zako,
	/// <summary>
	/// Fixed at 1000 so it stays clear of the numbered range.
	/// </summary>
	NonPlayable = 1000,
}
