/*
 * Streams sound to a device as the body of one HTTP POST over a TCP connection. PushSoundFrame
 * feeds frames into an AudioBuffer. OpenStream connects, picks a G.711 µ-law or ADPCM header from
 * the configured output codec and writes only that header. PlaybackLoop then writes each chunk the
 * buffer yields onto the same network stream until cancelled, and ClearSources closes the TCP
 * client.
 */
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class AudioUplinkStream : CameraStreamBase
{
    #region - Fields declare -

    private Stream _networkStream;

    private readonly AudioBuffer _audioBuffer;

    private TcpClient _tcpClient;

    #endregion

    #region - Initialize object -

    public AudioUplinkStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The buffer is shared: PushSoundFrame fills it and PlaybackLoop drains it.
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
        // Sets ipAddress and port, with 80 passed in; the Connect call below uses both.
        SetServerAndPort(80);

        _tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _tcpClient.Connect(ipAddress, port);

        _networkStream = _tcpClient.GetStream();

        var outputCodec = CameraHelper.GetOutputCodec(conParams);
        // Any codec other than G711UOutputSoundCodec gets the ADPCM header, so there are only two
        // possible requests.
        string request = (outputCodec is G711UOutputSoundCodec) ? BuildG711URequest() : BuildAdpcmRequest();
        byte[] requestBytes = Encoding.UTF8.GetBytes(request);
        // No body follows yet. A failing Connect or Write throws out of OpenStream rather than
        // making it return false.
        _networkStream.Write(requestBytes, 0, requestBytes.Length);

        return true;
    }


    protected override void ClearSources()
    {
        if (_tcpClient == null)
        {
            return;
        }

        _tcpClient.Close();
        // Clearing the field makes a second ClearSources call return early.
        _tcpClient = null;
    }


    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // A null chunk is skipped and the token is checked again; each non-null chunk becomes
            // more of the POST body.
            var request = _audioBuffer.NextChunk();
            
            if (request != null)
            {
                _networkStream.Write(request, 0, request.Length);
            }
        }
    }

    #endregion

    #region - Additional methods -

    private String BuildG711URequest()
    {
        string auth = $"Basic {AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password)}";

        // The header ends in a blank line, so the bytes PlaybackLoop writes later are read as the
        // body; Content-Length is a fixed 9999999, not a measured size.
        string request = $"POST /audio/toserver.cgi HTTP/1.1\r\n" +
                         $"User-Agent: {ClientInfo.UserAgent}\r\n" +
                         $"Host: {ipAddress}\r\n" +
                         $"Connection: Keep-Alive\r\n" +
                         $"Cache-Control: no-cache\r\n" +
                         $"Content-Type: audio/basic\r\n" +
                         $"Content-Length: 9999999\r\n" +
                         $"Authorization: {auth}\r\n\r\n";

        return request;
    }


    private String BuildAdpcmRequest()
    {
        string auth = $"Basic {AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password)}";

        // Same header as BuildG711URequest except for the Content-Type value.
        string request = $"POST /audio/toserver.cgi HTTP/1.1\r\n" +
                         $"User-Agent: {ClientInfo.UserAgent}\r\n" +
                         $"Host: {ipAddress}\r\n" +
                         $"Connection: Keep-Alive\r\n" +
                         $"Cache-Control: no-cache\r\n" +
                         $"Content-Type: audio/32KADPCM\r\n" +
                         $"Content-Length: 9999999\r\n" +
                         $"Authorization: {auth}\r\n\r\n";
        
        return request;
    }

    #endregion
}
