/*
 * Treats a raw TCP byte stream as a motion signal by comparing each 1024-byte read with the last
 * read that differed. A difference raises OnMotionDetected for the whole frame, and the first
 * equal read after that raises OnNoMotionDetected. OpenStream must run first, since it opens the
 * connection and stream that PlaybackLoop reads.
 */
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic;
using Basic.Utils.Network;
using Basic.Utils.Xml;

public class TcpFrameProvider3 : CameraStreamBase
{
    private TcpClient RtspConnection; //сокет для подключения к камере
    private Stream stream; //поток для получения медиапотока с камеры
    private bool isDetecting; //определяет, находимся ли мы в данный момент в режиме детекции
    /// <summary>
    /// A single rectangle from (0,0) with width and height 1, passed with every motion event.
    /// </summary>
    private Rect[] fullFrameRegion = new Rect[] { new Rect(0, 0, 1, 1) };

    public TcpFrameProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    //устанавливаем соединение:
    protected override bool OpenStream(CancellationToken token)
    {
        //парсим адрес:
        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        //сбрасываем состояние детектора и производим определение параметров детектора:
        isDetecting = false;
        // Runs after the address is parsed, so the port 5656 it sets replaces the parsed port for
        // the connection.
        SetupDetector();

        RtspConnection = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        //подключаемся к камере:
        RtspConnection.Connect(ipAddress, port);
        //получаем ссылку на поток:
        stream = RtspConnection.GetStream();
        // Returns true whenever control reaches here, because a failed Connect throws instead of
        // returning false.
        return true;
    }

    protected override void ClearSources()
    {
        if (RtspConnection != null)
        {
            RtspConnection.SendTimeout = 1;
            RtspConnection.ReceiveTimeout = 1;
            RtspConnection.Close();
            RtspConnection = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        byte[] previous = new byte[1024];
        byte[] current = null;
        int size = 1024;
        int bytesRead = 0;
        // The first read only primes the baseline and never raises an event.
        bytesRead = stream.Read(previous, 0, size);
        while (!token.IsCancellationRequested)
        {
            current = new byte[1024];
            bytesRead = stream.Read(current, 0, size);
            if (bytesRead == 0)
                break;
            // Whole 1024-byte buffers are compared whatever bytesRead was, and the baseline moves
            // forward only when a difference is found.
            if (!ByteSearch.RangeEquals(previous, 0, previous.Length, current, 0, current.Length))
            {

                isDetecting = true;
                previous = current;
                current = null;

                OnMotionDetected(fullFrameRegion);
            }
            else if (isDetecting)
            {
                isDetecting = false;
                OnNoMotionDetected();
            }
        }
    }

    private void SetupDetector()
    {
        port = 5656;
    }
}
