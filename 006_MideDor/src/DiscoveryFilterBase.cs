using System;
using Basic.Device.Discovery.Comparers.EnumPriority;
using Gardalor.IpDevices.Discovery;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;

/// <summary>
/// The base of 006 MideDor/RegexDiscoveryFilter.cs. A Belravio discovery filter with its priority (an IPriorityVerificator,
/// as the built prioritized verificators): a found device whose reply text (kept by the Belravio finder DHDiscovery3 under
/// its DiscoveryResponseKey) the filter's MatchesValue takes is allowed; any other is skipped, so other verificators still
/// get a say.
/// </summary>
internal abstract class DiscoveryFilterBase : IPriorityVerificator
{
    protected DiscoveryFilterBase(BelravioPriority priority)
    {
        Priority = priority;
    }

    public Enum Priority { get; private set; }

    protected abstract bool MatchesValue(string value);

    public VerificationType IdentifyDevice(DeviceInformation deviceInformation)
    {
        string response;
        if (!deviceInformation.AdditionalParameters.TryGetValue(DHDiscovery3.DiscoveryResponseKey, out response) || string.IsNullOrEmpty(response))
            return VerificationType.Skip;
        return MatchesValue(response) ? VerificationType.Allowed : VerificationType.Skip;
    }
}
