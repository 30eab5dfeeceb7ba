/*
 * Sends buffered sound to a device as UDP datagrams. PushSoundFrame fills an AudioBuffer,
 * OpenStream creates and connects a UdpClient, and PlaybackLoop sends each chunk from the buffer
 * until the token is cancelled. ClearSources closes the client.
 */
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using System.Net.Sockets;
using System.Threading;

internal class UdpAudioUplink : CameraStreamBase
{
    #region - Fields declare -

    protected AudioBuffer _audioBuffer;

    private UdpClient _udpClient;

    #endregion

    #region - Initialize object -

    public UdpAudioUplink(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _audioBuffer = new AudioBuffer(200, 1000);
    }

    #endregion

    #region - Processing record -

    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        _audioBuffer.AddSoundFrame(frame);
    }

    #endregion

    #region - Main methods -

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);

        _udpClient = UdpClientFactory.Create(null, null, false, false, base.UsesIpv6, reuseAddress: false);
        // The port set by SetServerAndPort is not used here; datagrams go to fixed port 5432.
        // Connecting a UDP client sends nothing, so OpenStream returns true without any reply from
        // the device.
        _udpClient.Connect(ipAddress, 5432);

        return true;
    }

    protected override void ClearSources()
    {
        if (_udpClient != null)
        {
            _udpClient.Close();
        }
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            var request = _audioBuffer.NextChunk();

            // A null chunk sends nothing; each non-null chunk is sent whole as a single datagram.
            if (request != null)
            {
                UdpClientExtensions.Send(_udpClient, request, request.Length);
            }
        }
    }
    #endregion

}
