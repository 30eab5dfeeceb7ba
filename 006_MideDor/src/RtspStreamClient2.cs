/*
 * Sets up an RTSP client that keeps its session state in an RtspTrackParser2 built from the
 * constructor arguments, then checks server responses and receives media. Each Parse*Response
 * override runs the base parser first and calls a State method on the same response only if the
 * base accepted it, so a base failure stops the chain. ReceiveMedia picks which tracks to read
 * from State.SecondaryStreamType and builds one StreamSettings entry per track. It then passes the
 * entries and the GET and POST client streams to an RtspFrameReader2, which reads frames until the
 * token is cancelled.
 */
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspStreamClient2 : RtspTunnelClient3
{
    public RtspStreamClient2(string in_mpURL, string in_mpLogin, NetworkStreamType in_StreamType,
        string in_DevIP, int in_DevPort, string in_DevPath, bool toUseTestMode,
        bool ThumbStream, bool TestBadVideoProtocol, bool IsGardalorAutostart, bool needAddSegment, bool secureChannel,
        bool Segment)
        : base(in_mpURL, in_mpLogin, in_StreamType, in_DevIP, in_DevPort, in_DevPath, toUseTestMode, Segment)
    {
        // The state object must be created before any of its properties are set below, and later
        // code casts State back to RtspTrackParser2, so this type has to stay.
        this.State = new RtspTrackParser2();
        this.State.IsAuthenticated = true;
        this.State.Manufacturer = in_mpURL;
        this.State.FirmwareVersion = in_mpLogin;
        this.State.UseRtcp = ThumbStream;
        this.State.UseSecureChannel = secureChannel;
        this.State.UseUdp = IsGardalorAutostart;
        this.State.PrimaryStreamType = in_StreamType;
        this.State.IsRealTimeMode = TestBadVideoProtocol;
        // Resets the processing context to the default ProcessingState value.
        this.State.Context = default(ProcessingState);
        this.State.NeedAddSegment = needAddSegment;
        this.State.ServerVersion = string.Format("rtsp://{0}:{1}{2}", in_DevIP, in_DevPort, this.StreamPath);

    }

    /// <summary>
    /// Returns exactly what the base parser returns and adds no checks of its own.
    /// </summary>
    protected override bool ParseOptionsResponse(string response)
    {
        if (!base.ParseOptionsResponse(response))
        {
            return false;
        }

        return true;
    }

    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        // Succeeds only if both the base parse and the state's credential check on the same
        // response pass.
        return this.State.CheckCredentials(response, true);
    }

    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response))
        {
            return false;
        }
        return this.State.SendRequest(response, true);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response))
        {
            return false;
        }

        return this.State.ReadResponse(response, true);
    }

    protected override bool ParseSetupMetadataResponse(string response)
    {
        if (!base.ParseSetupMetadataResponse(response))
        {
            return false;
        }

        return this.State.Reconnect(response, true);
    }

    public override void ReceiveMedia(Action<byte[], bool> in_VideoCallback,
        Action<byte[], bool> in_AudioCallback, Action<byte[], bool> in_eventCallback,
        Action<byte[]> in_Callback, CancellationToken in_CancelToken)
    {
        // Collects one entry per track that will be read; the order of the checks below sets the
        // order of entries: video, then audio, then metadata.
        var blockParams = new List<StreamSettings>();

        if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndAudio
            || this.State.SecondaryStreamType == NetworkStreamType.VideoOnly
            || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata
            || this.State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata)
        {
            // Convert.ToByte throws if a State value can't be turned into a single byte, so bad
            // values fail here before any frame is read.
            var VideoBlock = new StreamSettings(Convert.ToByte(State.Host),
                Convert.ToByte(State.UserName),
                State.VideoPayloadType,
                FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264),
                false, in_VideoCallback, in_Callback);

            blockParams.Add(VideoBlock);
            // Sends the parser's stored configuration bytes to the video callback with the flag
            // set to true before the reader starts.
            in_VideoCallback((this.State as RtspTrackParser2).VideoConfigBytes, true);
            in_VideoCallback((this.State as RtspTrackParser2).AudioConfigBytes, true);
        }

        if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndAudio
            || this.State.SecondaryStreamType == NetworkStreamType.AudioOnly
            || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            var AudioBlock = new StreamSettings(Convert.ToByte(State.Cookie),
                Convert.ToByte(State.Nonce),
                State.AudioPayloadType,
                null,
                false, in_AudioCallback, in_Callback);
            blockParams.Add(AudioBlock);
        }

        // Metadata is read only for the two stream types that include metadata.
        if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata
            || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            var MetaDataBlock = new StreamSettings(Convert.ToByte(State.Realm),
                Convert.ToByte(State.Vendor),
                State.MetadataPayloadType,
                null,
                false, in_eventCallback, in_Callback);

            blockParams.Add(MetaDataBlock);
        }

        // If no stream type matched, no reader is created and an ApplicationException is thrown
        // saying reception could not be started.
        if (blockParams.Count > 0)
        {
            var mpConnection = new RtspFrameReader2(GetClient.GetStream(),
                PostClient.GetStream(), blockParams, this.State);
            // Runs on the calling thread until the token is cancelled or the reader stops.
            mpConnection.ReceiveFrames(in_CancelToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
