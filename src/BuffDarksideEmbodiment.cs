/// <summary>
/// A mark the caster (summoner) leaves on a victim; 死者選別の鎌 kills the marked.
/// </summary>
public sealed class BuffDarksideEmbodiment : BuffBase
{
    public PartyBehaviour summoner { get { return caster; } }

    protected override void OnInitialize()
    {
    }

    protected override void OnDestroy()
    {
    }
}
