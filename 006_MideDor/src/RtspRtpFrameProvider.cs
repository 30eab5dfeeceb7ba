/*
 * Frame provider for a generic RTSP/RTP camera, built on RtspStreamBase2. The constructor reads
 * the address and its argument part once, and switches in that argument string tune
 * StreamOptions4. OnStartingAsync can then reorder the transports to try. The host, path and port
 * overrides all read the same stored address. The main stream, or an address without arguments, is
 * answered from the address itself; other substreams go through NetworkAddressHelper's substream
 * lookups.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Description;
using Gardalor;
using Basic;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils.Network;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System.ServiceModel.Discovery;

public class RtspRtpFrameProvider : RtspStreamBase2
{
    /// <summary>
    /// Argument part of the address, with string.Empty as the fallback. Every switch is found by
    /// substring match, so a flag also matches inside any longer token that contains it.
    /// </summary>
    private readonly string arguments;

    private readonly string address;

    public RtspRtpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        address = NetworkAddressHelper.GetAddressFromRtspUrl(conParams);
        // Default transport order is HTTP first, then TCP, then UDP.
        ConnectionTypes = new List<ConnectionType>
        {
            ConnectionType.HTTP,
            ConnectionType.TCP,
            ConnectionType.UDP
        };
        arguments = NetworkAddressHelper.GetAddressPart(address, AddressPart.Argument, string.Empty);
        StreamOptions4.BitOrder = GBitOrder.MSBFirst;
        StreamOptions4.SetEnabled(true);
        // These three flags form an else-if chain, so only the first one present, in the order
        // --nka, --nrtcp, --enablertspka, takes effect. For example, "--nrtcp --nka" only disables
        // keep-alive.
        if (arguments.Contains("--nka"))
        {
            StreamOptions4.EnableKeepAlive(false);
        }
        else if (arguments.Contains("--nrtcp"))
        {
            StreamOptions4.DisableRtcp(true);
        }
        else if (arguments.Contains("--enablertspka"))
        {
            // Reverses the SetEnabled(true) call made above.
            StreamOptions4.SetEnabled(false);
        }
        StreamOptions4.SetPushDeviceChannel(conParams.PushDeviceChannel);
        StreamOptions4.SetChannelId(conParams.Id);
        // ORPC mode is set here only when the argument string is non-empty.
        if (!string.IsNullOrEmpty(arguments))
        {
            StreamOptions4.SetOrpcMode(arguments.Contains("--orpc"));
        }
    }

    /// <summary>
    /// The checks are independent ifs, so when several flags appear the last one checked wins:
    /// "--rt --ru" ends with UDP, TCP, HTTP. "--rh" rebuilds the default order. The order is fixed
    /// before base.OnStartingAsync is called.
    /// </summary>
    protected override bool OnStartingAsync(CancellationToken b)
    {
        if (!string.IsNullOrEmpty(arguments) && arguments.Contains("--rh"))
        {
            ConnectionTypes = new List<ConnectionType>
            {
                ConnectionType.HTTP,
                ConnectionType.TCP,
                ConnectionType.UDP
            };
        }
        if (!string.IsNullOrEmpty(arguments) && arguments.Contains("--rt"))
        {
            ConnectionTypes = new List<ConnectionType>
            {
                ConnectionType.TCP,
                ConnectionType.HTTP,
                ConnectionType.UDP
            };
        }
        if (!string.IsNullOrEmpty(arguments) && arguments.Contains("--ru"))
        {
            ConnectionTypes = new List<ConnectionType>
            {
                ConnectionType.UDP,
                ConnectionType.TCP,
                ConnectionType.HTTP
            };
        }
        return base.OnStartingAsync(b);
    }

    protected override string GetPrimaryUrl()
    {
        string text = NetworkAddressHelper.GetAddressPart(address, AddressPart.Host, string.Empty);
        // The main stream, or any stream when the address has no arguments, uses the host as
        // written; other substreams call GetSubStreamHost, passing that host in.
        if (base.SubParams.StreamType == StreamTypes.SubStream0 || string.IsNullOrEmpty(arguments))
        {
            return text;
        }
        text = NetworkAddressHelper.GetSubStreamHost(address, text, base.SubParams.StreamType);
        return text;
    }

    protected override string GetRequestPath()
    {
        string text = NetworkAddressHelper.GetAddressPart(address, AddressPart.Path, string.Empty);
        if (base.SubParams.StreamType == StreamTypes.SubStream0 || string.IsNullOrEmpty(arguments))
        {
            return text;
        }
        // Unlike GetPrimaryUrl, for substreams this passes StreamOptions4's default path rather
        // than the path just read.
        text = NetworkAddressHelper.GetSubStreamPath(address, StreamOptions4.GetDefaultPath(), base.SubParams.StreamType);
        return text;
    }

    protected override int GetPort(ConnectionType b)
    {
        // The HTTP default is 443 when a secure connection is enabled, else 80; the RTSP default
        // is 554. Both lookups read the port part of the same address and differ only in the
        // default passed. int.Parse throws FormatException on a non-numeric result.
        int num = ConnectionHelper.IsSecureConnectionEnabled(conParams) ? 443 : 80;
        string text = num.ToString(System.Globalization.CultureInfo.InvariantCulture);
        string text2 = 554.ToString(System.Globalization.CultureInfo.InvariantCulture);
        int num2 = int.Parse(NetworkAddressHelper.GetAddressPart(address, AddressPart.Port, text2));
        int num3 = int.Parse(NetworkAddressHelper.GetAddressPart(address, AddressPart.Port, text));
        // When arguments are present, the substream-aware lookups replace both values, even for
        // SubStream0.
        if (!string.IsNullOrEmpty(arguments))
        {
            num2 = int.Parse(NetworkAddressHelper.GetSubStreamPort(address, text2, base.SubParams.StreamType));
            num3 = int.Parse(NetworkAddressHelper.GetSubStreamPort(address, text, base.SubParams.StreamType));
        }
        // HTTP and SecureHTTP get the HTTP port; every other transport gets the RTSP port.
        if (b == ConnectionType.HTTP || b == ConnectionType.SecureHTTP)
        {
            return num3;
        }
        return num2;
    }
}
