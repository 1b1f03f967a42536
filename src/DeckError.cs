/// <summary>
/// Result codes for a deck check: no error, cost over, or not enough.
/// </summary>
public enum DeckError
{
    NoError,
    CostOver,
    NotEnough,
}
