/// <summary>
/// 反魂蝶: marks the caster while its butterfly is out; only the debuff effect shows.
/// </summary>
public sealed class DebuffPainting : Debuff
{
}
