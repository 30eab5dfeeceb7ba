// The drivers' name (about 900 calls of NetworkAddressHelper.GetAddressPart(address, part, default) in 006) for 003's
// AddressParser, which splits a device address into the same parts with the same arguments (003's own
// NetworkAddressHelper.cs, the older form of ConnectionParametersExtensions, stays out).
global using NetworkAddressHelper = AddressParser;
