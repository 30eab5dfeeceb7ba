/// <summary>
/// Holds the "ProcessRequest" method name as one shared constant.
/// </summary>
internal sealed class ProcessRequestMethod
{
    public const string ProcessRequestName = "ProcessRequest";
}
