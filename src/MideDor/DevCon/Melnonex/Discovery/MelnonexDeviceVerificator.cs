using System;
using System.Text.RegularExpressions;

namespace MideDor.DevCon.Melnonex.Discovery
{
    /// <summary>
    /// Used in 006 MelnonexPlugin.cs's (IPC, SD)-Series kit. Passes, with the given priority, a device whose discovery answer
    /// matches the regex (the plug-in's DeviceClass pattern), on the built AdditionalParameterVerificator: the answer is the
    /// one the kit's finder (the built DHDiscovery3) keeps.
    /// </summary>
    public class MelnonexDeviceVerificator : AdditionalParameterVerificator
    {
        public MelnonexDeviceVerificator(Regex regex, Enum priority)
            : base(regex, DHDiscovery3.DiscoveryResponseKey, priority)
        {
        }
    }
}
