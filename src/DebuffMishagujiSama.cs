using UnityEngine;

public sealed class DebuffMishagujiSama : DebuffDontEnterBase
{
    GameObject fx;
    GameObject fxPrefab;

    /// <summary>
    /// Entering base ends this debuff.
    /// </summary>
    void OnEnterBase()
    {
        Dismiss();
    }
}
