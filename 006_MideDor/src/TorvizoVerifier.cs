/*
 * Accepts a device only when its stored discovery response has a HostName value equal to one of
 * six fixed names, ignoring case. A missing response or any other name yields Denied.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

public class TorvizoVerifier : IDeviceVerificator
{
    public VerificationType IdentifyDevice(DeviceInformation device)
    {
        string response;
        if (!device.AdditionalParameters.TryGetValue("CaldabexDiscoveryResponseKey", out response))
        {
            return VerificationType.Denied;
        }

        // The lookbehind takes the text after HostName":" up to the next quote, so "HostName":
        // "X-Series" gives X-Series. When there is no match, the result is empty and matches no
        // name.
        string hostName = Regex.Match(response, @"(?<=HostName""\s*:\s*"")[^""]+").Value;
        if (!string.IsNullOrEmpty(response))
        {
            if (hostName.Equals("torvizo", StringComparison.InvariantCultureIgnoreCase) ||
                hostName.Equals("torvizo x series", StringComparison.InvariantCultureIgnoreCase) ||
                hostName.Equals("torvizo x-series", StringComparison.InvariantCultureIgnoreCase) ||
                hostName.Equals("torvizo-x-series", StringComparison.InvariantCultureIgnoreCase) ||
                hostName.Equals("x series", StringComparison.InvariantCultureIgnoreCase) ||
                hostName.Equals("x-series", StringComparison.InvariantCultureIgnoreCase))
            {
                return VerificationType.Allowed;
            }
        }
        return VerificationType.Denied;
    }
}
