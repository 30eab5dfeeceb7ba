// NetworkAddressHelper, as the 006 drivers name it (GetAddressPart(address, part, default value), GetIpAddress, ...), is
// 003's AddressParser (003's own NetworkAddressHelper.cs, the connection parameters' extensions, is out: a repeat of
// ConnectionParametersExtensions).
global using NetworkAddressHelper = AddressParser;
