namespace Gardalor.ConfigProviding.Requests.Server.ArchiveInfo
{
    /// <summary>
    /// The archive info requests of a client program (051's AppConstructor, 101's bridge start the archive info
    /// service with it), beside 014's ServerAppArchiveInfoRequestCreator: the contract names no member.
    /// </summary>
    public class ClientAppArchiveInfoRequestCreator : IArchiveInfoRequestCreator
    {
    }
}
