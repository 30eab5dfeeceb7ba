/*
 * Looks up a camera's old_spook_port from its http.asp page. Two RTSP providers, one for H.264 and
 * one for JPEG, use that lookup to set their port. Each provider parses Host and Port from the
 * configured address and picks a path by StreamType in its constructor. On OpenConnection it
 * replaces Port with the probed value, or 553, before opening the base connection.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;

using System.Security.Cryptography.X509Certificates;

using Basic;
using Basic.Deprecated;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Checksums;
using Basic.Utils.String;
using GardalorSdk.Interfaces.VideoStreamProviding;
using GardalorSdk.Server.VideoStreamProviding;

public static class OldSpookPortProbe
{
    /// <summary>
    /// Returns true only when a non-empty response was read and its value parsed; otherwise
    /// portNumber stays -1. A missing or non-numeric value makes int.Parse throw, which is logged
    /// and yields false. Thread interrupt and abort exceptions are caught without logging.
    /// </summary>
    public static bool TryGetOldSpookPort(NetworkCredential credentials, string connectionString, out int portNumber)
    {
        portNumber = -1;
        try
        {
            // The one static lock serializes every probe in the process, so concurrent provider
            // opens wait for each other's HTTP request.
            lock (SyncRoot)
            {
                string response = HttpHelper4.GetString(credentials, string.Format("http://{0}/http.asp", connectionString), false, true, null, "\r\n", false, 15000);
                if (!string.IsNullOrEmpty(response))
                {
                    // The Number value of the old_spook_port entry is cut out between the '(' and
                    // ')' delimiters.
                    string portString = ConfigParser.ExtractValue(response, "old_spook_port", "Number", new[] { '(' }, new[] { ')' });
                    portNumber = int.Parse(portString);
                    return true;
                }
            }
        }
        catch (System.Threading.ThreadInterruptedException)
        {
        }
        catch (System.Threading.ThreadAbortException)
        {
        }
        catch (Exception x)
        {
            Logger.WriteException(x, string.Empty);
        }

        return false;
    }

    private static readonly object SyncRoot = new object();
}

public class RtspH264StreamProvider : StreamProviderBase
{
    public RtspH264StreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Host falls back to the whole address and Port to 80 when the address has no port part; a
        // non-numeric port part makes int.Parse throw here.
        this.Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        this.Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // A High StreamType gets the sxga H.264 path; every other type gets the 480p path.
        if (this.subParams.StreamType == Gardalor.StreamTypes.High)
            this.Path = "/rtsph264sxga";
        else
            this.Path = "/rtsph264480p";
    }

    protected override bool OpenConnection()
    {
        // Port is an out argument, so it is always overwritten: the probed number on success, else
        // -1 and then 553. The constructor's Port value never reaches base.OpenConnection.
        if (!OldSpookPortProbe.TryGetOldSpookPort(this.CameraCredentials, this.conParams.Address, out Port))
        {
            // Если порт не определен, то берем его по умолчанию
            Port = 553;
        }

        return base.OpenConnection();
    }

    protected override string GetPrimaryRequestPath()
    {
        return null;
    }

    protected override string GetSecondaryRequestPath()
    {
        return null;
    }
}

public class RtspJpegStreamProvider : StreamProviderBase
{
    public RtspJpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        this.Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // A High StreamType gets the 480p JPEG path; every other type gets CIF.
        if (this.subParams.StreamType == Gardalor.StreamTypes.High)
            this.Path = "/rtspjpeg480p";
        else
            this.Path = "/rtspjpegcif";
    }

    protected override bool OpenConnection()
    {
        // Same port rule as the H.264 provider: the probed value, or 553 when the probe returns
        // false.
        if (!OldSpookPortProbe.TryGetOldSpookPort(this.CameraCredentials, this.conParams.Address, out Port))
        {
            // Если порт не определен, то берем его по умолчанию
            Port = 553;
        }

        return base.OpenConnection();
    }

    protected override string GetPrimaryRequestPath()
    {
        return null;
    }

    protected override string GetSecondaryRequestPath()
    {
        return null;
    }
}
