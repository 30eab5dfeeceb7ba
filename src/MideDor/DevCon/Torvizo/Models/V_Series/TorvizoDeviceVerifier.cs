/*
 * Checks the discovery response stored under "CaldabexDiscoveryResponseKey" for a HostName value
 * and marks the device as InvalidModel only when that name is one of six X-Series spellings; every
 * other case returns NotApproved.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

namespace MideDor.DevCon.Torvizo.Models.V_Series
{
    public class TorvizoDeviceVerifier : DeviceVerifierBase2
    {
        public override VerificationType CheckVerification(DeviceInformation device)
        {
            if (!device.AdditionalParameters.TryGetValue("CaldabexDiscoveryResponseKey", out var s)) return VerificationType.NotApproved;
            // The lookbehind takes the quoted value after HostName, so "HostName" : "X-Series"
            // yields X-Series, which then matches case-insensitively; with no HostName, hn is
            // empty and matches nothing.
            var hn = Regex.Match(s, @"(?<=HostName""\s*:\s*"")[^""]*").Value;
            if (!string.IsNullOrEmpty(s))
            {
                if (hn.Equals("torvizo", System.StringComparison.InvariantCultureIgnoreCase)
                    || hn.Equals("torvizo x series", System.StringComparison.InvariantCultureIgnoreCase)
                    || hn.Equals("torvizo x-series", System.StringComparison.InvariantCultureIgnoreCase)
                    || hn.Equals("torvizo-x-series", System.StringComparison.InvariantCultureIgnoreCase)
                    || hn.Equals("x series", System.StringComparison.InvariantCultureIgnoreCase)
                    || hn.Equals("x-series", System.StringComparison.InvariantCultureIgnoreCase))
                    return VerificationType.InvalidModel;
            }
            return VerificationType.NotApproved;
        }
    }
}
