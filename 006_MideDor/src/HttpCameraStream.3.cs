/*
 * Streams from a camera over a single RTSP-over-HTTP client with no fallback, splitting video into
 * start-code units for the inherited FrameDispatcher. Connect first runs the inherited session
 * reset, then builds and connects the client, logging any exception and returning false instead of
 * throwing. RegisterFrameHandlers needs the client from a successful Connect. Video then flows
 * through OnVideoData to the dispatcher and on to OnH264Frame. Sound is decoded by the codec name
 * in the track's FormatData, with G711 A-law accepted alongside the other formats.
 */
using System;
using System.Text;

public abstract class HttpCameraStream : DispatchingStreamBase
{
    /// <summary>
    /// UseTcpFallback and the Enable flags are only passed through to the client constructor; they
    /// add no retry here.
    /// </summary>
    protected bool UseTcpFallback;

    protected RtspClient2 Client;

    protected bool EnableKeepAlive = true;

    protected bool EnableAuthentication = true;

    protected bool EnableRetransmission = true;

    protected bool EnableMetadata = true;

    /// <summary>
    /// Shared by the G711 u-law and A-law branches and keeps state between calls.
    /// </summary>
    protected G711Decoder G711Codec = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

    public HttpCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override bool Connect()
    {
        // E.g. sound off with motion detection on gives VideoAndMetadata; sound on with detection
        // on gives VideoaAndAudioAndMetadata.
        MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.None;
        if (this.conParams.IsSoundOn) 
        {
            rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else 
        {
            rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }
        if (this.conParams.IsCamMDEnabled)
        {
            if (rspType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            }
        }
        // Runs DispatchingStreamBase.Connect, which resets the dispatcher and issues a new
        // StreamId and ChannelId before the new client is created.
        base.Connect();
        try
        {
            this.Client = new RtspHttpClient(this.conParams.Login, this.conParams.Password, rspType, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.EnableAuthentication, this.UseTcpFallback, this.EnableKeepAlive, this.EnableMetadata, this.EnableRetransmission, conParams.IsIpv6Enabled);
            return this.Client.Connect();
        }
        catch (Exception ex)
        {
            Logger.Write(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (this.Client != null)
            {
                this.Client.Disconnect();
                this.Client = null;
            }
        }
        catch (Exception)
        {
            // Unlike the fallback stream, this keeps the client reference when Client.Disconnect
            // throws.
            throw;
        }
    }

    protected override void RegisterFrameHandlers()
    {
        // Must follow a successful Connect, since Client is null before it and after Disconnect.
        this.Client.SetHandlers(this.OnVideoData, this.OnSoundData, this.OnEventData, this.OnRawData);
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
        // Split cuts the payload at the common video start codes into separate units.
        var nals = FrameSplitter2.Split(b, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.Common));
        if (nals.Count > 0)
        {
            // Only the last unit carries the caller's flag; e.g. three units are dispatched as
            // false, false, c. FrameIndex is passed by reference so the dispatcher can advance it
            // across calls, and an empty split result dispatches nothing.
            for (int i = 0; i < nals.Count - 1; i++)
            {
                Dispatcher.Dispatch(nals[i], 0, nals[i].Length, false, this.StreamId, ref this.FrameIndex);
            }
            Dispatcher.Dispatch(nals[nals.Count - 1], 0, nals[nals.Count - 1].Length, c, this.StreamId, ref this.FrameIndex);
        }
    }

    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) 
        {
            return;
        }
        // FormatData starts with a 4-byte codec-name length, then the name, then a parameter
        // string beginning at byte 4 plus that length.
        int title_len = BitConverter.ToInt32(Client.SoundTrack.FormatData, 0);
        string title = Encoding.UTF8.GetString(Client.SoundTrack.FormatData, 4, title_len).Trim();

        Gardalor.Frames.Sound.RawSoundFrame frame = null;
        if (String.Compare(title, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string copy_str = Encoding.ASCII.GetString(Client.SoundTrack.FormatData, 4 + title_len, Client.SoundTrack.FormatData.Length - 4 - title_len);
            // config is hexadecimal, so "1210" gives 4624. config and the three length fields
            // throw if they are not numeric, while bitrate falls back to 0.
            int config = int.Parse(ConfigParser.ExtractValue(copy_str, "config", new char[1] { '=' }, new char[1] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLen = int.Parse(ConfigParser.ExtractValue(copy_str, "SizeLength", new char[1] { '=' }, new char[1] { ';' }));
            int IndexLength = int.Parse(ConfigParser.ExtractValue(copy_str, "IndexLength", new char[1] { '=' }, new char[1] { ';' }));
            int IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(copy_str, "IndexDeltaLength", new char[1] { '=' }, new char[1] { ';' }));
            int bitres = 0;
            int.TryParse(ConfigParser.ExtractValue(copy_str, "bitrate", new char[1] { '=' }, new char[1] { ';' }), out bitres);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, IndexDeltaLength, IndexLength, sizeLen, bitres);
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0)
        {
            byte[] frameData = G711Codec.Accumulate(b);
            // A null from Accumulate means no frame is ready yet, so nothing is raised.
            if (frameData == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(frameData));
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.G711a.ToString(), true) == 0)
        {
            byte[] frameData = G711Codec.Accumulate(b);
            if (frameData == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(frameData));
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string copy_str = Encoding.ASCII.GetString(Client.SoundTrack.FormatData, 4 + title_len, Client.SoundTrack.FormatData.Length - 4 - title_len);
            // The parameter string must be a bare integer, scaled by 1000: "24" gives 24000.
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(copy_str) * 1000, Gardalor.Frames.Sound.GBitOrder.Normal);
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        // An unmatched codec name (compared ignoring case) leaves frame null and drops the packet.
        if (frame == null)
        {
            return;
        }
        FrameProviderBase2.PrepareFrame(frame);
        base.RaiseSoundFrame(frame);
    }

    protected virtual void OnEventData(byte[] b, bool c)
    {
        // Event and raw data are only checked and dropped; derived classes can override these
        // handlers.
        if (b == null || (b.Length == 0))
        {
            return;
        }
    }

    protected virtual void OnRawData(byte[] b)
    {
        if (b == null || (b.Length == 0))
        {
            return;
        }
    }
}
