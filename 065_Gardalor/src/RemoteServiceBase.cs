/// <summary>
/// A client's service that answers from the servers it is connected to.
/// </summary>
public abstract class RemoteServiceBase
{
}
