namespace Basic.Utils.Network
{
    /// <summary>
    /// A part of a device address string "host:port/path%keys" (see AddressParser.GetAddressPart).
    /// </summary>
    public enum AddressPart
    {
        IpAddress,
        Port,
        MediaPath,
        KeyOption,
        // The names the 006 drivers give the same parts (NetworkAddressHelper.GetAddressPart = AddressParser's).
        Host = IpAddress, IP = IpAddress, Ip = IpAddress, Address = IpAddress, HostName = IpAddress, Hostname = IpAddress,
        IPAddress = IpAddress, IpOnly = IpAddress, HostOrIP = IpAddress, IpOrHost = IpAddress, PureIpAddress = IpAddress,
        PORT = Port, port = Port, PortOnly = Port, TCPPort = Port, PortNumber = Port,
        Path = MediaPath, PATH = MediaPath,
        // 006 CameraMedia reads the record stream's path (its GetMediaPath) under this name.
        FullAddress = MediaPath,
        // 006's generic RTSP stream (AddressRtspFrameProvider): the host, the stream path, the option keys after '%'.
        Name = IpAddress, Pass = MediaPath, Params = KeyOption,
        // 006's Caldabex streams (RtspStreamProvider7): the host, then the port.
        First = IpAddress, Second = Port,
    }
}
