/// <summary>
/// Holds "ProcessRequest" as a compile-time constant shared by request-handling code.
/// </summary>
class RequestConstants
{
    public const string ProcessRequestName = "ProcessRequest";
}
