/// <summary>
/// 幻朧月睨: counters a spell card cast strictly inside the squared range amount.
/// </summary>
public sealed class BuffSpecaCounterKaguya : BuffSpecaCounter
{
    protected override void OnInitialize()
    {
    }

    protected override void OnDestroy()
    {
    }

    public override bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance)
    {
        return sqrDistance < amount;
    }
}
