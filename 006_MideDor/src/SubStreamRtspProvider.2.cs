using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using System.Threading;
using Basic.Utils.Network;
using Gardalor;

public class SubStreamRtspProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    // Switches for an RTSP client of its own (keep-alive, the audio/video track requests); the built base's session decides
    // them itself (the tracks from the stream type), so nothing reads them.
    protected bool sendKeepAlive, requestAudioTrack, requestVideoTrack;

    /// <summary>
    /// Конструктор класса SubStreamRtspProvider.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public SubStreamRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        //Задаем параметры видеопотока:
        sendKeepAlive = true;

        requestAudioTrack = false;
        requestVideoTrack = false;
    }

    /// <summary>
    /// Программное получение RTSP-ссылки на видеопоток.
    /// </summary>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken tkn)
    {
        // Uses the whole address as the host when no IP part can be taken out of it.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);

        // Starts from the address port or 554; GetSubPath may overwrite it before ContentBase is
        // built.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.TCPPort, "554"));

        auxiliaryText = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.MediaPath, string.Empty);

        // For the main stream, Path2 stays as the stream info taken from the address.
        if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            //URI дополнительного потока.
            auxiliaryText = GetSubPath();
        }

        // Must come after GetSubPath, which can change rtspPort.
        ContentBase = string.Format("rtsp://{0}:{1}{2}", ipAddress, port, auxiliaryText);
        return base.OpenStream(tkn);
    }

    /// <summary>
    /// выдает  url основного потока
    /// </summary>
    /// <returns></returns>
    protected string GetMainPath()
    {

        return null;
    }
    /// <summary>
    /// выдает  url дополнительного потока
    /// </summary>
    /// <returns></returns>
    protected string GetSubPath()
    {
        GetSettings();
        return "/sub";
    }
    void GetSettings()
    {
        Dictionary<string, string> pParams = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
        // A value that cannot be parsed leaves the earlier port.
        int reportedPort;
        if (int.TryParse(pParams["rtp.rtspport"], out reportedPort))
            port = reportedPort;
    }


    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
        string camAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int portnumber = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.TCPPort, "80"));
    }
}
