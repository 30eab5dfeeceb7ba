/*
 * Listens for motion alarms over a plain TCP connection and turns them into motion and no-motion
 * events. OpenStream connects to port 5656 on the camera host, PlaybackLoop reads 1024-byte chunks
 * until the stream ends, and ClearSources closes the client.
 */
using System;
using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class TcpAlarmListener : CameraStreamBase
{
    private TcpClient _client;
    private System.IO.Stream _stream;
    private bool _motion;
    /// <summary>
    /// The same single rectangle at the origin, with width and height 1, is passed with every
    /// motion event.
    /// </summary>
    private System.Windows.Rect[] _fullRectangle = {new System.Windows.Rect(0, 0, 1, 1)};

    public TcpAlarmListener(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // This parsed port, 80 by default, is replaced by Orbit_Configuration, so the port in the
        // address is never used for the connection.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        _motion = false;

        Orbit_Configuration();

        _client = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _client.Connect(ipAddress, port);
        _stream = _client.GetStream();

        return true;
    }

    void Orbit_Configuration()
    {
        port = 5656;
    }

    protected override void ClearSources()
    {
        if (_client != null)
        {
            _client.SendTimeout = 1;
            _client.ReceiveTimeout = 1;
            _client.Close();
            _client = null;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
    {
        Byte[] data = new Byte[1024];
        int quarter = 1024;
        int length = 0;
        // The first chunk is read and discarded before the loop starts checking.
        length = _stream.Read(data, 0, quarter);
        while (true)
        {
            length = _stream.Read(data, 0, quarter);
            if (length <= 0)
                break;
            // Only the first byte of each chunk is checked. A value above 48 raises a motion event
            // for every such chunk, while no-motion fires once, on the change back.
            if (data[0] > 48)
            {
                _motion = true;
                OnMotionDetected(_fullRectangle);
            }
            else if (_motion)
            {
                _motion = false;
                OnNoMotionDetected();
            }
        }
    }
}
