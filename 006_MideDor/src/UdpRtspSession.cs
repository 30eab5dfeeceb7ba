/*
 * Runs an RTSP session derived from TcpRtspSession, with an RtspResponseParser2 as its State, and
 * the constructor fills that state from the session options. Each Parse...Response override
 * accepts a response only when the base class accepts it, then returns the result of one State
 * method for that step. ReceiveMedia turns State.SecondaryStreamType into up to three
 * StreamSettings and reads them with an RtspFrameReader2 over the TCP connection's stream.
 */
using Gardalor.Config;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class UdpRtspSession : TcpRtspSession
{
    public UdpRtspSession(string manufacturer, string firmwareVersion, NetworkStreamType streamType, string host, int port, string path, bool useTcpTransport, bool useRtcp, bool realTimeMode, bool useUdp, bool alternativeMode, bool useSecureChannel, bool allowRetry)
        : base(manufacturer, firmwareVersion, streamType, host, port, path, useTcpTransport, allowRetry)
    {
        // State is replaced by an RtspResponseParser2 first, so all the values set below land on
        // the new object.
        State=new RtspResponseParser2();
        State.IsAuthenticated=false;
        State.Manufacturer=manufacturer;
        State.FirmwareVersion=firmwareVersion;
        State.UseRtcp=useRtcp;
        State.UseUdp=useUdp;
        State.UseSecureChannel=useSecureChannel;
        State.PrimaryStreamType=streamType;
        State.IsRealTimeMode=realTimeMode;
        State.Context=default(ProcessingState);
        State.AlternativeMode=alternativeMode;
        State.ServerVersion=string.Format("rtsp://{0}:{1}{2}",host,port,StreamPath);
    }
    
    protected override bool ParseOptionsResponse(string response)
    {
        if (!base.ParseOptionsResponse(response)) return false;
        return true;
    }

    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response)) return false;
        // CheckCredentials runs only after the base accepts the DESCRIBE response, and false from
        // either check ends the step.
        return State.CheckCredentials(response, false);
    }

    /// <summary>
    /// Each setup step is paired with its own State method: video with SendRequest, audio with
    /// ReadResponse and metadata with Reconnect.
    /// </summary>
    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response)) return false;
        return State.SendRequest(response, false);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response)) return false;
        return State.ReadResponse(response, false);
    }

    protected override bool ParseSetupMetadataResponse(string response)
    {
        if (!base.ParseSetupMetadataResponse(response)) return false;
        return State.Reconnect(response, false);
    }
    
    public override void ReceiveMedia(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, Action<byte[], bool> onMetadata, Action<byte[]> onPacket, CancellationToken cancellationToken)
    {
        List<StreamSettings> list=new List<StreamSettings>();
        if (State.SecondaryStreamType==NetworkStreamType.VideoAndAudio || State.SecondaryStreamType==NetworkStreamType.VideoOnly || State.SecondaryStreamType==NetworkStreamType.VideoaAndAudioAndMetadata || State.SecondaryStreamType==NetworkStreamType.VideoAndMetadata)
        {
            // Convert.ToByte turns State.Host and State.UserName into the first two values; it
            // throws for non-numeric text or values above 255 and gives 0 for null, and no frame
            // start bytes are passed.
            var videoSettings=new StreamSettings(Convert.ToByte(State.Host),Convert.ToByte(State.UserName),State.VideoPayloadType,null,false,onVideo,onPacket);
            list.Add(videoSettings);
        }
        // Audio applies to video-and-audio, audio-only and the three-part combination, while
        // metadata below applies only to the two combinations that include it.
        if (State.SecondaryStreamType==NetworkStreamType.VideoAndAudio || State.SecondaryStreamType==NetworkStreamType.AudioOnly || State.SecondaryStreamType==NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            var audioSettings=new StreamSettings(Convert.ToByte(State.Cookie),Convert.ToByte(State.Nonce),State.AudioPayloadType,null,false,onAudio,onPacket);
            list.Add(audioSettings);
        }
        if (State.SecondaryStreamType==NetworkStreamType.VideoaAndAudioAndMetadata || State.SecondaryStreamType==NetworkStreamType.VideoAndMetadata)
        {
            var metadataSettings=new StreamSettings(Convert.ToByte(State.Realm),Convert.ToByte(State.Vendor),State.MetadataPayloadType,null,false,onMetadata,onPacket);
            list.Add(metadataSettings);
        }
        if (list.Count>0)
        {
            // The TCP connection's stream is passed as both stream arguments, and ReceiveMedia
            // returns once ReceiveFrames does.
            var reader=new RtspFrameReader2(TcpConnection.GetStream(),TcpConnection.GetStream(),list,State);
            reader.ReceiveFrames(cancellationToken);
            return;
        }
        // This is thrown when SecondaryStreamType is none of the five values checked above, so the
        // list is empty.
        throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
