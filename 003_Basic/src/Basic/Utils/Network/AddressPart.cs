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
    }
}
