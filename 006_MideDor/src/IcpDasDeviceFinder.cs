/*
 * Supplies the discovery port, response port, probe bytes and reply parser that DeviceFinderBase3
 * works with. ParseDeviceInformation keeps only replies whose UTF-8 text matches the regex given
 * to the constructor. Each kept reply becomes a DeviceInformation holding the sender's IP address
 * and the matched text as its model name.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

internal class IcpDasDeviceFinder : DeviceFinderBase3
{
    /// <summary>
    /// The whole match value becomes ModelName, so this pattern decides both which replies are
    /// accepted and what model string is reported.
    /// </summary>
    private readonly Regex _nameRegex;

    public IcpDasDeviceFinder(Regex nameRegex)
    {
        this._nameRegex = nameRegex;
    }

    #region Overrides of DeviceFinderBase3

    protected override int DiscoveryPort { get { return 54321; } }

    protected override int ResponsePort { get { return 57188; } }

    protected override byte[] ProbePacket
    {
        get { return _queryBytes; }
    }

    protected override string ErrorMessage
    {
        get { return _exceptionMessage; }
    }

    public override string FinderName
    {
        get { return _finderName; }
    }

    /// <summary>
    /// Returns null to reject a reply when the sender has no address or the decoded text has no
    /// non-empty match. With etModelRegex from IcpDasPlugin, a reply containing "NAME=PET-7060"
    /// gives ModelName "NAME=PET-7060", because Match.Value is the whole match, prefix included.
    /// </summary>
    protected override DeviceInformation ParseDeviceInformation(IPEndPoint senderAddress, byte[] response)
    {
        if (senderAddress.Address == null)
        {
            return null;
        }

        var responseStr = Encoding.UTF8.GetString(response);
        Match nameMatch = this._nameRegex.Match(responseStr);
        string nameVal = nameMatch.Value;
        if (string.IsNullOrEmpty(nameVal))
        {
            return null;
        }

        var deviceInfo = new DeviceInformation()
        {
            BrandName = "ICP DAS",
            ModelName = nameVal,
            IpAddress = senderAddress.Address.ToString()
        };

        return deviceInfo;
    }

    #endregion

    /// <summary>
    /// Payload returned by ProbePacket; this single static array serves every finder instance.
    /// </summary>
    private static readonly byte[] _queryBytes = new[] { (byte)'I', (byte)'C', (byte)'P', (byte)'D', (byte)'A', (byte)'S', (byte)'7', (byte)'1', (byte)'8', (byte)'8', (byte)'E', (byte)',', (byte)'0', (byte)'0', (byte)'\r' };
    private readonly string _exceptionMessage = "An error occurred while searching for devices with ICP DAS Finder";
    private readonly string _finderName = "ICPDASCustomFinder";
}
