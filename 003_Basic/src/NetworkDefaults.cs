/// <summary>
/// Holds one shared constant, the default network timeout value 15000.
/// </summary>
public class NetworkDefaults
{
    public const int DefaultTimeout = 15000;
}
