/*
 * Describes a device as a set of readable and writable text properties, such as maker, model,
 * firmware, serial number, address, location and type. It also holds online and secure flags, plus
 * a login and password for access.
 */
using System;

/// <summary>
/// Интерфейс для устройства
/// </summary>
public interface IDeviceDescriptor
{
    string Description
    {
        get; set;
    }

    /// <summary>
    /// Производитель.
    /// </summary>
    string Manufacturer
    {
        get; set;
    }

    bool IsOnline
    {
        get; set;
    }

    bool IsSecure
    {
        get; set;
    }

    string Address
    {
        get; set;
    }

    string Model
    {
        get; set;
    }

    string FirmwareVersion
    {
        get; set;
    }

    string SerialNumber
    {
        get; set;
    }

    string Login
    {
        get; set;
    }

    string Password
    {
        get; set;
    }

    string HardwareId
    {
        get; set;
    }

    string Location
    {
        get; set;
    }

    string Type
    {
        get; set;
    }

    string Subtype
    {
        get; set;
    }
}
