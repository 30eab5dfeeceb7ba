/*
 * A service that returns a license provider for a given channel number, or a default one.
 */
using Gardalor;

public interface ILicenseSource : IService
{
    IServerLicenseProvider GetLicenseSource(int sourceChannelNumber);
    IServerLicenseProvider GetDefaultLicenseSource();
}
