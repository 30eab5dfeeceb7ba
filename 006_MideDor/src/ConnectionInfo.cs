/*
 * Holds a caller's address, port, name, token and channel, fixed at construction, plus a date code
 * and session id that the session fills in later.
 */
using System;
using System.Globalization;
using System.Net;

internal class ConnectionInfo
{
    public IPAddress Address { get; private set; }

    public Int32 Port { get; private set; }

    public String DeviceName { get; private set; }

    public String Channel { get; private set; }

    public String AuthToken { get; private set; }

    public String DateCode { get; set; }

    public UInt32 SessionId { get; set; }

    public const UInt32 DefaultCode = 0;

    public const String ProductCode = "10116901";

    public ConnectionInfo(IPAddress ip, Int32 port, String deviceName, String authToken, Byte channel)
    {
        Address = ip; Port = port;

        DeviceName = deviceName; AuthToken = authToken;

        // Stored as invariant decimal text, so channel 5 becomes "5".
        Channel = channel.ToString(CultureInfo.InvariantCulture);
    }
 }
