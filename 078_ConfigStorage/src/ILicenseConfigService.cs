/*
 * Service contract whose Initialize receives the config store, connection tracker, videowall
 * checker and license status.
 */
using Gardalor;

internal interface ILicenseConfigService : IService
{
    void Initialize(IConfigStore configStore, TimedServersConnectionsTracker connectionsTracker, VideowallLicenseChecker licenseChecker, ILicenseStatus licenseStatus);
}
