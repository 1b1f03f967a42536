/// <summary>
/// 一条戻り橋: marks every ally of the caster for the card's time; only the buff effect shows.
/// </summary>
public sealed class BuffPunishmentChaserCanvas : Buff
{
}
