/*
 * Pushes raw sound frames to a camera as an HTTP multipart POST over a plain TCP connection.
 * OpenStream connects and arms the first-frame flag. The first ProcessSoundFrame call then puts
 * the POST request headers, with Basic authentication, in front of its data. Every call writes one
 * multipart part header followed by the frame's undecoded bytes, and ClearSources releases the TCP
 * client.
 */
using System;
using System.Text;
using Gardalor.IpDevices.Discovery;
using Gardalor.Frames;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;
using System.Net.Sockets;
using System.IO;

public class AudioPushStream : AudioStreamBase
{
    /// <summary>
    /// Scratch buffer reused for every write. The request header, part header and frame bytes
    /// together must fit in 2048 bytes, or Buffer.BlockCopy throws ArgumentException.
    /// </summary>
    private readonly byte[] _sendBuffer = new byte[2048];

    private TcpClient _tcpClient;

    private Stream _networkStream;

    private readonly byte[] _partHeader;

    private bool _isFirstFrame;

    public AudioPushStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        String text = "----------AoutBoundary\r\nContent-Type: audio/pcm\r\nContent-Length: 1024\r\n";
        this._partHeader = Encoding.UTF8.GetBytes(text);
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        base.SetServerAndPort(80);
        this._tcpClient = SocketFactory.CreateClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
        this._tcpClient.Connect(this.ipAddress, this.port);
        this._networkStream = this._tcpClient.GetStream();
        // Reset on every open so that a reconnected stream sends a fresh request header before its
        // first part.
        this._isFirstFrame = true;
        return true;
    }

    protected override void ClearSources()
    {
        SocketCloser.ReleaseClient(this._tcpClient);
        this._tcpClient = null;
    }

    private String BuildRequestHeader()
    {
        String text = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
        return String.Format("POST /cgi-bin/cmd/encoder?SEND_AUDIO HTTP/1.1\r\nContent-Type: multipart/x-mixed-replace;boundary=----------AoutBoundary\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\nAuthorization: {0}\r\n\r\n", text);
    }

    protected override void ProcessSoundFrame(RawSoundFrame frame)
    {
        // Counts the bytes of _sendBuffer filled so far, and ends as the length to write.
        int num = 0;
        if (this._isFirstFrame)
        {
            String s = this.BuildRequestHeader();
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            Buffer.BlockCopy(bytes, 0, this._sendBuffer, 0, bytes.Length);
            num = bytes.Length;
            this._isFirstFrame = false;
        }
        Buffer.BlockCopy(this._partHeader, 0, this._sendBuffer, num, this._partHeader.Length);
        num += this._partHeader.Length;
        // Example: on a later call, the 71-byte part header is followed by a 1024-byte frame at
        // offset 71, so 1095 bytes are written.
        Buffer.BlockCopy(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, this._sendBuffer, num, frame.UndecodedRefData.Length);
        num += frame.UndecodedRefData.Length;
        this._networkStream.Write(this._sendBuffer, 0, num);
    }
}
