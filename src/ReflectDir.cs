/// <summary>
/// Reflection choice: none, the X axis or the Z axis.
/// </summary>
public enum ReflectDir
{
    None,
    XAxis,
    ZAxis,
}
