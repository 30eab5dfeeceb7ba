/*
 * Receives an RTSP stream over the TCP connection, with RtspTrackParser3 holding the negotiated
 * track state. The constructor creates that parser in StreamState. Each Parse override runs the
 * base check first, then hands the same response to the parser. StartReceiving turns the parsed
 * channel numbers and payload types into channel records and passes them to the interleaved reader
 * on the connection's stream. Describe and both setup responses must be parsed before
 * StartReceiving, because the channel values come from them.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
// Joined: sdpParser = the base's StreamState; its channel records and '$' reader = the built
// PendingFrameRecord/InterleavedPacketReader3 (ReadPackets = ReadInterleavedFrames), as RtspTunnelFrameClient.cs.
using RtpChannelDescriptor = PendingFrameRecord;
using InterleavedPacketReader2 = InterleavedPacketReader3;

public class TcpRtspSource3 : TcpRtspSourceBase
{
    public TcpRtspSource3(string ip, string login, RtspStreamType type, string ip_adress, int port, string real_stream, bool need_photo, bool need_meta)
        : base(ip, login, type, ip_adress, port, real_stream, need_photo, need_meta)
    { 
        // The parser is created here so every Parse override and StartReceiving can use it, and it
        // stays in StreamState for the life of the source.
        StreamState = new RtspTrackParser3();
        StreamState.RequestedStreamType = type;
        StreamState.ControlUrl = string.Format("rtsp://{0}:{1}{2}", ip_adress, port, real_stream);
    }

    protected override bool ParseDescribeResponse(string response)
    {
        // The base check comes first; if it fails, the parser never sees the response.
        if (!base.ParseDescribeResponse(response)) return false;           
        return StreamState.ParseMediaDescription(response, false);
    }

    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response)) return false;
        // Video setup fills the plain Interleaved* fields through ParseSessionTransport.
        return StreamState.ParseSessionTransport(response, false);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response)) return false;
        // Audio setup fills the Setup* fields instead, and StartReceiving reads the audio channel
        // from those.
        return StreamState.ParseSetupResponse(response, false);
    }

    public override void StartReceiving(Action<byte[], bool> videoCallback, Action<byte[], bool> audioCallback, System.Threading.CancellationToken cancellationToken)
    {
        List<RtpChannelDescriptor> channels = new List<RtpChannelDescriptor>();

        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio
            || StreamState.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte parses the channel strings as decimal, so a value that is not numeric
            // or is above 255 throws here.
            RtpChannelDescriptor channel = new RtpChannelDescriptor(
                Convert.ToByte(StreamState.InterleavedRtpChannel),
                Convert.ToByte(StreamState.InterleavedRtcpChannel),
                StreamState.VideoPayloadType,
                null,
                false,
                videoCallback
            );
            channels.Add(channel);

            // The parser's ConfigBytes go to the video callback with flag true before any packets
            // are read, but only when longer than 4 bytes.
            if ((StreamState as RtspTrackParser3).ConfigBytes != null
                && (StreamState as RtspTrackParser3).ConfigBytes.Length > 4)
            {
                videoCallback((StreamState as RtspTrackParser3).ConfigBytes, true);
            }                
        }

        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio
            || StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly
        )
        {
            // The audio channel is built from the values stored by ParseSetupAudioResponse.
            RtpChannelDescriptor channel = new RtpChannelDescriptor(
                Convert.ToByte(StreamState.SetupInterleavedRtpChannel),
                Convert.ToByte(StreamState.SetupInterleavedRtcpChannel),
                StreamState.AudioPayloadType,
                null,
                false,
                audioCallback
            );
            channels.Add(channel);             
        }


        // With no channel, nothing is read and an ApplicationException is thrown.
        if (channels.Count > 0)
        {
            InterleavedPacketReader2 reader = new InterleavedPacketReader2(
                RtspConnection.GetStream(),
                channels
            );
            // The reader gets both channel records and the token; StartReceiving returns only when
            // ReadInterleavedFrames returns.
            reader.ReadInterleavedFrames(cancellationToken);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP"); 
    }
}
