/// <summary>The type of NetworkDeviceBase's lock object (obfuscated name, not in the source): a plain monitor object.</summary>
public sealed class _X5Fe1nKFuUPemLGt0NdWJr6RLDE
{
}
