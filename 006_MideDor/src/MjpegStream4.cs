/*
 * MJPEG stream over HTTP: OpenStream derives the host from the configured address, reads the data
 * port from the camera's login page, builds the stream client, and returns whether authentication
 * succeeded. The port lookup logs the request and the full response before scanning it.
 */
using System;
using System.Net;
using System.Threading;

using Gardalor.Debugging;

using Basic;
using Basic.Diagnostics;
using Basic.Utils.Network;
using MideDor.DevCon.Romb.Models._0712.Video;
using MideDor.DevCon.Beward.Models.B_Series.Video;

public class MjpegStream4: HttpAsyncWorker
{
    public MjpegStream4(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override bool OpenStream(CancellationToken token)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);

        channelNumber = 0;
       
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;

        // A missing port makes the open fail before any client is created; a non-numeric value
        // makes int.Parse throw.
        string httpPort = GetHttpPort();
            if (string.IsNullOrEmpty(httpPort))
            {
                return false;
            }
            port = int.Parse(httpPort);

        videoStream = new CameraStreamClient2(Credentials2, host, port, channelNumber, BSeriesType.B10_29_Series, subParams.StreamType, conParams.Id, conParams.IsIpv6Enabled);

        return videoStream.Authenticate();
    }
    /// <summary>
    /// Returns the value parsed from the first page line that holds the port option entry, or null
    /// when no line does.
    /// </summary>
    string GetHttpPort()
    {
        string[] pageLines = CameraHttpClient3.GetLines(
            Credentials2,
            string.Format("http://{0}/login.asp", conParams.Address));

        Logger.Log("Определение порта данных." + Environment.NewLine +
            "Запрос: " + string.Format("http://{0}/login.asp", conParams.Address) + Environment.NewLine +
            "Ответ: " + string.Join("\n", pageLines));

        foreach (string line in pageLines)
        {
            if (line.Contains("document.outcfg_frm.port.options[0]=new Option('"))
            {
                // The field value is taken after the option prefix, with ',' and ')' passed to the
                // parser as delimiters.
                return TextParser.GetFieldValue(line, "document.outcfg_frm.port.options[0]=new Option('", new char[] { ',' }, new char[] { ')' });
            }
        }
        return null;
    }

    protected string GetCustomUrl()
    {
        return null;
    }

    protected string GetCustomPath()
    {
        return null;
    }

    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential httpCredential = new NetworkCredential(conParams.Login, conParams.Password);

        string hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        // "80" is passed as the fallback for an address without a port part; int.Parse throws on a
        // non-numeric port.
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
