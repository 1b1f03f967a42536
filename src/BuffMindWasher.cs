/// <summary>
/// 恐怖催眠術: held by the hypnotist while its victim is mind-washed.
/// </summary>
public sealed class BuffMindWasher : BuffBase
{
    protected override void OnInitialize()
    {
    }

    protected override void OnDestroy()
    {
    }
}
