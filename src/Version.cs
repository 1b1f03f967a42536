/// <summary>
/// バージョン情報
/// </summary>
public static class Version
{
	public const string version = "4.0.0";

	/// <summary> 体験版 </summary>
	public static bool isDemo { get { return true; } }

	/// <summary> ベータ版 </summary>
	public static bool isBeta { get { return IsBeta(version); } }

	/// <summary>
	/// 数字だけでない版 (4.0.0b など) はベータ
	/// </summary>
	public static bool IsBeta(string savedVersion)
	{
		System.Version v;
		return !System.Version.TryParse(savedVersion, out v);
	}

	/// <summary>
	/// 公開されている版 (テキストの最初の行) がこの版より新しい
	/// </summary>
	public static bool IsDeprecated(string downloadedText)
	{
		System.Version latest;
		var line = (downloadedText ?? string.Empty).Trim().Split('\n')[0].Trim();
		return System.Version.TryParse(line, out latest) && latest > System.Version.Parse(version);
	}
}
