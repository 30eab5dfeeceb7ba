/*
 * Sets up a camera video stream over a single TCP connection. Handshake sends an HTTP GET that
 * asks for RTP interleaved in the same connection, checks that the status is 200, and reads the
 * video port and the interleaved channel numbers from the reply into StreamInfo. StartStreaming
 * must run after a successful Handshake: it builds an RTP channel for each media kind in
 * StreamInfo and starts an RtpReceiver on the same DataStream. Video payloads then flow through
 * OnVideoData into RawDataSink. Subclasses set Host, Port and ContentBase before calling this
 * Handshake, and CloseConnection closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Basic.Utils.Network;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;

public abstract class RtspTcpStream : CameraStreamBase
{
    protected System.Net.Sockets.TcpClient TcpConnection; protected System.Net.Sockets.NetworkStream DataStream; 
    protected StreamDescription StreamInfo; protected NalUnitSplitter3 Session = new NalUnitSplitter3();
    /// <summary>
    /// The format string in Handshake completes this, since "HTTP/1." plus "1" gives HTTP/1.1. The
    /// same prefix is the key used to find the status code in the reply.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    public RtspTcpStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool Handshake()
    {
        base.Handshake();
        // The Authorization line is added only when the login or password is non-empty, and it
        // carries both as plain text separated by a space. The Transport line asks for RTP
        // interleaved on channels 0-1 of this TCP connection.
        string r = string.Format("GET {0} {1}1\r\nUser-Agent: {2}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(conParams.Login) && string.IsNullOrEmpty(conParams.Password) ? "" : "Authorization: {3} {4}\r\n") + "Content-Length: 57\r\n\r\nCseq: 1\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n", ContentBase, HttpVersion, QueryStringBuilder.UserAgent, conParams.Login, conParams.Password);
        TcpConnection = SocketFactory.CreateTcpClient(base.GetConnectTimeout(), conParams.IsIpv6Enabled);
        TcpConnection.Connect(Host, Port);
        DataStream = TcpConnection.GetStream();
        string response = string.Empty;
        if (!RtspFrameSource2.SendText(DataStream, r))
        {
            Logger.Error("Неудача при посылке сообщения камере по протоколу."); return false;
        }
        // Reads until the blank line (CR LF CR LF) that ends the header block.
        if ((response = RtspFrameSource2.ReadResponse(DataStream, new byte[] { 13, 10, 13, 10 }, 200, 1)) == null) 
        { 
            Logger.Error("Неудача при приеме ответа с камеры."); return false; 
        }
        // For a reply that starts with HTTP/1.1 200 OK, the value between the spaces after the
        // version is 200. Any other value ends the handshake with false.
        string statusCode = ConfigParser.ExtractValue(response, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
        if (statusCode != "200") 
        { 
            Logger.Error("При попытке установить соединение пришёл ответ с кодом: " + statusCode); return false;
        }
        StreamInfo = new SdpDescription();
        // int.Parse makes a missing or non-numeric m=video field throw. The audio port below is
        // optional and is set only when it parses.
        StreamInfo.VideoPort = int.Parse(ConfigParser.ExtractValue(response, @"m=video", new char[] { ' ' }, new char[] { ' ' }));
        int audioPort;
        if (int.TryParse(ConfigParser.ExtractValue(response, @"m=audio", new char[] { ' ' }, new char[] { ' ' }), out audioPort)) StreamInfo.AudioPort = audioPort;
        // For example, hisiinterleaved=0-1; gives RTP channel 0 (between = and -) and RTCP channel
        // 1 (between - and ;).
        StreamInfo.VideoRtpChannel = ConfigParser.ExtractValue(response, @"hisiinterleaved", new char[] { '=' }, new char[] { '-' });
        StreamInfo.VideoRtcpChannel = ConfigParser.ExtractValue(response, @"hisiinterleaved", new char[] { '-' }, new char[] { ';' });
        // The stream type is fixed to video only, so StartStreaming creates just the video
        // channel.
        StreamInfo.SupportedStreamType = RtspStreamType.VideoOnly;
        StreamInfo.StreamType = RtspStreamType.VideoOnly;
        // Clears splitter state left over from an earlier connection.
        Session.Reset();
        return true;
    }

    protected override void CloseConnection()
    {
        if (TcpConnection != null)
        {
            TcpConnection.SendTimeout = 1; TcpConnection.ReceiveTimeout = 1; TcpConnection.Close();
            // Setting the field to null makes a repeated close do nothing.
            TcpConnection = null;
        }
    }

    protected override void StartStreaming()
    {
        List<RtpChannel2> channels = new List<RtpChannel2>();
        if (StreamInfo.StreamType == RtspStreamType.VideoAndAudio || StreamInfo.StreamType == RtspStreamType.VideoOnly || StreamInfo.StreamType == RtspStreamType.VideoaAndAudioAndMetadata || StreamInfo.StreamType == RtspStreamType.VideoAndMetadata)
        {
            // Convert.ToByte throws if a channel string is not a number from 0 to 255.
            RtpChannel2 videoChannel = new RtpChannel2(Convert.ToByte(StreamInfo.VideoRtpChannel), Convert.ToByte(StreamInfo.VideoRtcpChannel), StreamInfo.VideoPort, null, false, new Action<byte[], bool>(OnVideoData)); channels.Add(videoChannel);
        }
        if (StreamInfo.StreamType == RtspStreamType.VideoAndAudio || StreamInfo.StreamType == RtspStreamType.AudioOnly || StreamInfo.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            RtpChannel2 audioChannel = new RtpChannel2(Convert.ToByte(StreamInfo.AudioRtpChannel), Convert.ToByte(StreamInfo.AudioRtcpChannel), StreamInfo.AudioPort, null, false, new Action<byte[], bool>(OnAudioData)); channels.Add(audioChannel);
        }
        if (StreamInfo.StreamType == RtspStreamType.VideoAndMetadata || StreamInfo.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            RtpChannel2 metadataChannel = new RtpChannel2(Convert.ToByte(StreamInfo.MetadataRtpChannel), Convert.ToByte(StreamInfo.MetadataRtcpChannel), StreamInfo.MetadataPort, null, false, new Action<byte[], bool>(OnMetadata)); channels.Add(metadataChannel);
        }
        // With no channel there is nothing to read, so an exception is thrown instead of starting
        // the receiver.
        if (channels.Count > 0)
        {
            RtpReceiver receiver = new RtpReceiver(DataStream, channels, StreamInfo); 
            receiver.Start();
        }
        else { throw new ApplicationException("Не удалось запустить прием данных по RTSP"); }
    }
    private void OnVideoData(byte[] data, bool last)
    {
        // Null or empty payloads are dropped. Any other payload is written whole to RawDataSink,
        // whatever the last flag says.
        if (data == null || data.Length == 0) return;
        RawDataSink.Write(data, 0, data.Length);
    }
    private void OnAudioData(byte[] data, bool last) { }
    private void OnMetadata(byte[] data, bool last) { }
}
