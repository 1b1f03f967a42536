using UnityEngine;

public partial class MoriyaRingBehaviour
{
    //REMOTECALL
    /// <summary>
    /// Shows the hit effect where the ring struck its enemy.
    /// </summary>
    [RPC]
    private void HitFx(Vector3 position)
    {
        Object.Instantiate(hitFxPrefab, position, Quaternion.identity);
    }
}
