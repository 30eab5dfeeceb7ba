/*
 * Builds the HTTP stream location for a camera served through StreamProviderBase6 and pushes
 * resolution and frame-rate settings to it. OpenStream splits the configured address into host and
 * port, maps the main stream to Video=0 and the sub stream to Video=1 on GetStream.cgi, and
 * composes ContentBase. It hands over to the base OpenStream only when a path was chosen. The
 * static SetCameraSettings works from the connection parameters alone, sending an authenticated
 * GET for each setting the camera is not left to decide and logging each request with the reply.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Vidigi;
using MideDor.DevCon.Vidigi.Basic.Video;
using System;
using System.Net;

public class SimpleCameraStream : StreamProviderBase6
{
    public SimpleCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream()
    {
        // The full configured address is passed as the fallback value for the host part.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            Path = GetMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.SubStream)
        {
            Path = GetSubStreamPath();
        }
        if (string.IsNullOrEmpty(Path))
        {
            return false;
        }
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
        return base.OpenStream();
    }

    protected override string GetMainStreamPath()
    {
        return BuildStreamPath("0");
    }

    protected override string GetSubStreamPath()
    {
        return BuildStreamPath("1");
    }

    private string BuildStreamPath(string channel)
    {
        return "/GetStream.cgi?Video=" + channel;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Stream stays null for types other than main and sub; string.Format then writes it as
        // empty text in the query.
        string stream = null;
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            stream = "CH=0";
        }
        else if (subParams.StreamType == StreamTypes.SubStream)
        {
            stream = "CH=1";
        }
        // Each setting is sent in its own request, so a resolution change and a frame-rate change
        // are two separate round trips and two log entries.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToParameter(subParams.VideoResolution);
            // The request uses the host and port parsed from conParams.Address.
            string request = string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, stream, res);
            var response = HttpHelper3.Get(credential, request);
            Logger.Write("Смена разрешения." + Environment.NewLine +
                "Запрос: " + request + Environment.NewLine +
                "Ответ:" + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string request = string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, stream, subParams.LiveFrameRate);
            var response = HttpHelper3.Get(credential, request);
            Logger.Write("смена фпс." + Environment.NewLine +
                "Запрос: " + request + Environment.NewLine +
                "Ответ:" + Environment.NewLine + response);
        }
    }
}
