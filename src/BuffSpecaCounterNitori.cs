/// <summary>
/// ハイドロカモフラージュ: counters every enemy spell card while it lasts, however far away it is
/// cast (the card gives it no range).
/// </summary>
public sealed class BuffSpecaCounterNitori : BuffSpecaCounter
{
    protected override void OnInitialize()
    {
    }

    protected override void OnDestroy()
    {
    }

    public override bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance)
    {
        return true;
    }
}
