/*
 * Opens an MJPEG video stream only when the camera reports MJPEG mode for the requested channel.
 * OpenStream resolves the host and port and then asks GetStreamPath for channel "0" (primary) or
 * "1" (secondary). GetStreamPath queries GetMultimedia.cgi over HTTP, logs the request and the
 * response, and reads the Mode value from the response. If that value is not mjpeg, Path becomes
 * null and OpenStream returns false without contacting the stream URL. Otherwise ContentBase is
 * built from the host, port and path, and the base class opens the stream.
 */
using System;

using MideDor.DevCon.Vidigi.Basic.Video;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Data;
using Basic.Exceptions;
using Basic.Utils.Network;
using System.Net;

public class MjpegStreamProvider : StreamProviderBase2
{
    # region Methods

    public MjpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream()
        {
            Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            // Path is assigned only for Primary or Secondary; for any other stream type it keeps
            // whatever value it already had.
            if (subParams.StreamType == StreamTypes.Primary)
                Path = GetPrimaryStreamPath();
            else if (subParams.StreamType == StreamTypes.Secondary)
                Path = GetSecondaryStreamPath();

            if (string.IsNullOrEmpty(Path))
                return false;

            ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
            return base.OpenStream();
        }

    protected override string GetPrimaryStreamPath()
        {
            return GetStreamPath("0");
        }

    protected override string GetSecondaryStreamPath()
        {
            return GetStreamPath("1");
        }

    private string GetStreamPath(string channel)
        {
            // The query uses conParams.Address exactly as given, not the parsed Host and Port.
            string response = HttpHelper3.GetString(CameraCredentials, string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, channel));

            Logger.Write(

                "Определение типа кодека." + Environment.NewLine +
                "Запрос: " + string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, channel) + Environment.NewLine +
                "Ответ:" + Environment.NewLine + response
            );

            // The value is taken with '=' and '<' as delimiters; ToLower makes the comparison
            // case-insensitive, so "MJPEG" also matches.
            response = ConfigParser.ExtractValue(response, "Mode", new char[] { '=' }, new char[] { '<' });
            if (response.ToLower() != "mjpeg")
                return null;

            // Channel "1" gives "/GetStream.cgi?Video=1".
            return "/GetStream.cgi?Video=" + channel;
        }
    #endregion

    #region Camera settings

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cr = new NetworkCredential(conParams.Login, conParams.Password);

        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
    #endregion
}
