/// <summary>
/// Where the server gets the configuration store's side that it tells about itself (ServerStateManager tells it
/// the server's state); the store's plug-in hands it out once it has created it.
/// </summary>
public interface IServerConfigProviderSource
{
    ILicenseStore GetServerConfigProvider();
}
