/// <summary>
/// The configuration store as the server opens it for its port (078's ConfigStoragePlugin.Create): what it
/// gives is the store's side the server talks to about itself and its licence.
/// </summary>
public interface LicenseStore
{
    ILicenseStore GetChannelLicense(int port);
}
