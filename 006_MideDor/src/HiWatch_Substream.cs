/*
 * Two stream providers open an HTTP video stream from a camera, one using H.264 paths and the
 * other JPEG paths. OpenStream takes the host part of the configured address, picks a path for the
 * primary or secondary stream, and builds the connection URI before the base class opens it.
 * Getting a path also queries the camera's param.cgi for the Network.RTSP.Port value, logs the
 * request and reply, and stores the parsed number in _port, which the URI then uses.
 */
using System;
using System.Net.Sockets;
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using Basic.Utils.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using Gardalor.IpDevices.Video.RTSP;

public class H264StreamProvider : StreamProviderBase
{
    public H264StreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FeatureFlags.SetFlag(true);
    }

    protected override bool OpenStream()
    {
        // The full address is the fallback when no host part is found, while the port query below
        // uses the unstripped conParams.Address.
        _address = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);

        if (subParams.StreamType == StreamTypes.Primary)
        {
            // The path getter sets _port as a side effect, so it must run before _connectionURI is
            // built.
            _streamCreationString = GetFirstStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.Secondary)
        {
            _streamCreationString = GetSecondStreamPath();
        }

        // For any other stream type the field keeps its earlier value; a null or empty path
        // returns false with no connection attempt.
        if (string.IsNullOrEmpty(_streamCreationString))
            return false;

        _connectionURI = $"http://{_address}:{_port}{_streamCreationString}";
        return base.OpenStream();
    }

    protected override string GetFirstStreamPath()
    {
        Orbit_Configuration();
        return "/h264";
    }

    protected override string GetSecondStreamPath()
    {
        Orbit_Configuration();
        return "/h264_2";
    }

    void Orbit_Configuration()
    {
        var h = HttpCameraClient.SendCommand(_connectionInfo, $"http://{conParams.Address}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port");

        ErrorLogger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + $"http://{conParams.Address}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port" + Environment.NewLine + "Ответ: " + h);

        // int.Parse throws when the reported value is not a number, so a bad reply surfaces as an
        // exception from OpenStream rather than as false.
        _port = int.Parse(h.GetByAttribute("Port", new[] { '=' }));
    }
}

/// <summary>
/// Реализация подключения к мжпег-потоку
/// </summary>
public class JpegStreamProvider : StreamProviderBase
{
    public JpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream()
    {
        _address = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);

        if (subParams.StreamType == StreamTypes.Primary)
        {
            _streamCreationString = GetFirstStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.Secondary)
        {
            _streamCreationString = GetSecondStreamPath();
        }

        if (string.IsNullOrEmpty(_streamCreationString))
            return false;

        _connectionURI = $"http://{_address}:{_port}{_streamCreationString}";
        return base.OpenStream();
    }

    protected override string GetFirstStreamPath()
    {
        Orbit_Configuration();
        return "/jpeg";
    }

    protected override string GetSecondStreamPath()
    {
        Orbit_Configuration();
        // Primary and secondary streams get the same path here.
        return "/jpeg";
    }

    void Orbit_Configuration()
    {
        var h = HttpCameraClient.SendCommand(_connectionInfo,
            $"http://{conParams.Address}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port");

        ErrorLogger.Log("Определение параметров." + Environment.NewLine + "Запрос: " +
            $"http://{conParams.Address}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port" +
            Environment.NewLine + "Ответ: " + h);

        _port = int.Parse(h.GetByAttribute("Port", new[] {'='}));
    }
}
