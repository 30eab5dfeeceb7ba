/// <summary>
/// Base of the device finders of this library.
/// </summary>
public abstract class DiscoveryBase
{
}
