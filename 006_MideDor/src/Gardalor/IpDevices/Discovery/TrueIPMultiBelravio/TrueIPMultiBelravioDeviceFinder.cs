using System.Text.RegularExpressions;

namespace Gardalor.IpDevices.Discovery.TrueIPMultiBelravio
{
    /// <summary>
    /// Written (part devPlug55; 006 BergerPlugin.cs finds its BG-IP4X with it, declared nowhere): the TrueIP/Belravio
    /// finder on the built listening finder (UdpDeviceDiscovery: no probe, the replies on its group): a reply holding a
    /// JSON "DeviceType" field (as the Belravio verificator of DeviceTypeRegexVerificator.cs reads it) is a device of
    /// the TrueIP brand, the field being the text the plug-in's DeviceType filter matches.
    /// </summary>
    public class TrueIPMultiBelravioDeviceFinder : UdpDeviceDiscovery
    {
        private static readonly Regex DeviceTypeField = new Regex(@"""DeviceType""\s*:\s*""[^""]*""", RegexOptions.IgnoreCase);

        public override string GetName()
        {
            return "TrueIP Belravio DeviceFinder";
        }

        protected override string DeviceBrand
        {
            get { return "TrueIP"; }
        }

        protected override Regex ResponsePattern
        {
            get { return DeviceTypeField; }
        }

        protected override string ServiceName
        {
            get { return "TrueIP Belravio discovery"; }
        }
    }
}
