/*
 * Describes a device as settable strings and flags, including its credentials, address and port.
 * Port is a string here, not a number.
 */
using System;

namespace Basic
{
    public interface IDeviceInfo
    {
        string Description { get; set; }

        string Name { get; set; }

        bool IsSecure { get; set; }

        bool IsOnline { get; set; }

        string Login { get; set; }

        string Password { get; set; }

        string Address { get; set; }

        string Port { get; set; }

        string Model { get; set; }

        string Vendor { get; set; }

        string Identifier { get; set; }

        string SerialNumber { get; set; }

        string Type { get; set; }// type of device, NVR/Device

        string Protocol { get; set; }
    }
}
