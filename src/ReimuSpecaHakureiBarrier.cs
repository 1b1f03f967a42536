/// <summary>
/// 霊夢のスペルカードの定数
/// </summary>
public static class ReimuSpecaHakureiBarrier
{
	/// <summary>
	/// Cooldown of 夢想封印: as short as the other moves that do not scale theirs.
	/// </summary>
	public const float InstantCoolDown = SpecaEffects.InstantCoolDown;
}
