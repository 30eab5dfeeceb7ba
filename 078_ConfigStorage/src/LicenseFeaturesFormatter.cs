using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The features the system's licences leave out, from those of each of its servers (MultiServerFeaturesInfoProcessor):
/// a feature is left out of the system when one server's licence leaves it out, and all are when there is no server.
/// </summary>
public static class LicenseFeaturesFormatter
{
    public static DisabledFeaturesInfo Format(IEnumerable<DisabledFeaturesInfo> serversFeatures)
    {
        var servers = serversFeatures.ToList();
        return new DisabledFeaturesInfo(
            servers.Count == 0 || servers.Any(s => s.IsVideowallDisabled()),
            servers.Count == 0 || servers.Any(s => s.IsMonitoringDisabled()),
            servers.Count == 0 || servers.Any(s => s.IsRestApiDisabled()));
    }
}
