/// <summary>
/// The fire-setter: its holder is spared by 式走る.
/// </summary>
public sealed class BuffArsonist : Buff
{
}
