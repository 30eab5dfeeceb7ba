namespace Gardalor.IpDevices.IP
{
    /// <summary>
    /// The address a device is to take (006 AxisIpChanger/AxisIpAddressChanger.ChangeIpAddress, a device type's
    /// ChangeIpAddress): from DHCP, or the new address with the mask and gateway when given (null: left out of the
    /// request).
    /// </summary>
    public class IpChangeRequiredInfo
    {
        public bool EnableDHCP { get; set; }

        public string NewAddress { get; set; }

        public string SubNetMask { get; set; }

        public string GatewayAddress { get; set; }
    }
}
