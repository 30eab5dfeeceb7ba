/*
 * Sub-stream that points the inherited MJPEG reader at a fixed snapshot-push path on the camera's
 * HTTP address. Connect fills in the host, port and URL before the base Connect runs.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;

using System.Threading;
using System.Net;
using System.Net.Sockets;
using Basic.Utils.Network;

using Basic.Device.CameraService;

using Basic.Utils.Media;

public class SnapshotSubStream : MjpegSubStreamBase4
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="conParams">Параметры подключения</param>
    /// <param name="subParams">Параметры соединения</param>
    public SnapshotSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool Connect(CancellationToken stopProcess)
    {
        // Инициализация параметров
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // The port falls back to 80 when the address has none, and int.Parse throws
        // FormatException on a non-numeric port. ContentBase joins host, port and path, so an
        // address with port 8080 gives a URL ending in :8080/now.jpg?snap=spush.
        hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path2 = "/now.jpg?snap=spush";
        ContentBase = string.Format("http://{0}:{1}{2}", host, hostPort, Path2);
        return base.Connect(stopProcess);
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credCache = new NetworkCredential(conParams.Login, conParams.Password);
        string hostAddr = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // Parses the host and port the same way as Connect, so a malformed port makes the settings
        // delegate throw.
        int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
    }
    /// <summary>
    /// An empty login and a null password are returned whatever conParams holds, so these overrides
    /// do not pass on the configured credentials.
    /// </summary>
    protected override string GetLogin()
    {
        return string.Empty;
    }
    protected override string GetPassword()
    {
        return null;
    }
}
