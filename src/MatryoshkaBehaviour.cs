using UnityEngine;

/// <summary>
/// マトリョーシカ人形: a summoned doll that only stands on the field. Being tall, effects put on it
/// go 3 units above its foot.
/// </summary>
public sealed class MatryoshkaBehaviour : CreatureBehaviour
{
    public override Vector3 forward { get { return transform.forward; } }

    protected override void OnInitialize()
    {
    }

    protected override void OnUpdate()
    {
    }
}
