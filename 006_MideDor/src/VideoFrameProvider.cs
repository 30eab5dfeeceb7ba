using System;
using System.Text;

/// <summary>
/// MJPEG variant that uses a UDP RTSP session and writes video bytes straight to FrameSink without
/// splitting them.
/// </summary>
public abstract class VideoFrameProvider : MjpegFrameProvider {
    protected bool IsRealTimeMode;
    protected RtspClient3 Connection;
    protected bool UseUdp = true;
    protected bool UseRtcp = true;
    protected bool UseSecureChannel = true;
    protected bool UseSequenceCheck = true;
    protected G711Decoder Decoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
    public VideoFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    /// <summary>
    /// Stream selection matches the H.264 provider. Here handshake exceptions propagate to the
    /// caller, because nothing catches them.
    /// </summary>
    protected override bool StartSession(System.Threading.CancellationToken token) {
        var streamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.None;
        if (conParams.IsSoundOn) {
            streamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndAudio;
        } else {
            streamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled) {
            if (streamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndAudio) {
                streamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata;
            } else {
                streamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata;
            }
        }
        base.StartSession(token);
        Connection = new UdpRtspSession(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, UseRtcp, IsRealTimeMode, UseUdp, UseSequenceCheck, UseSecureChannel, conParams.IsIpv6Enabled);
        return Connection.RunHandshake();
    }
    protected override void CloseConnection() {
        try {
            if (Connection != null) {
                Connection.Stop();
                Connection = null;
            }
        } catch (Exception) {
            // The reference is cleared even when Stop throws, so a later close does not stop the
            // same session again.
            Connection = null;
            throw;
        }
    }
    protected override void StartFrameReceiving(System.Threading.CancellationToken token) {
        Connection.ReceiveMedia(HandleVideoChunk, HandleSoundChunk, HandleMetadataChunk, HandleDataChunk, token);
    }
    protected virtual void HandleVideoChunk(byte[] data, bool isFrameEnd) {
        if (data == null || data.Length == 0) {
            return;
        }
        // MJPEG data is forwarded as-is. The frame-end flag is not used.
        FrameSink.Write(data, 0, data.Length);
    }
    protected virtual void HandleSoundChunk(byte[] data, bool isFrameEnd) {
        if (data == null || data.Length == 0) {
            return;
        }
        // RawPayload uses the same layout: a 4-byte name length, the name, then codec text.
        byte[] payload = Connection.ConnectionState.RawPayload;
        if (payload == null || payload.Length < 4) {
            return;
        }
        int nameLength = BitConverter.ToInt32(payload, 0);
        if (nameLength < 0 || nameLength > payload.Length - 4) {
            return;
        }
        string codecName = Encoding.UTF8.GetString(Connection.ConnectionState.RawPayload, 4, nameLength).Trim();
        Gardalor.Frames.Sound.RawSoundFrame frame = null;
        if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0) {
            // The AAC fmtp fields are required except bitrate, which defaults to 0.
            string fmtp = Encoding.ASCII.GetString(Connection.ConnectionState.RawPayload, 4 + nameLength, Connection.ConnectionState.RawPayload.Length - 4 - nameLength);
            int config = int.Parse(StringHelper.GetFieldValue(fmtp, "config", new char[] {'='}, new char[] {';'}), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(StringHelper.GetFieldValue(fmtp, "SizeLength", new char[] {'='}, new char[] {';'}));
            int indexLength = int.Parse(StringHelper.GetFieldValue(fmtp, "IndexLength", new char[] {'='}, new char[] {';'}));
            int indexDeltaLength = int.Parse(StringHelper.GetFieldValue(fmtp, "IndexDeltaLength", new char[] {'='}, new char[] {';'}));
            int bitrate = 0;
            int.TryParse(StringHelper.GetFieldValue(fmtp, "bitrate", new char[] {'='}, new char[] {';'}), out bitrate);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.PCMU.ToString(), true) == 0) {
            // The decoder is sized by the G.711 u-law granularity. A null result drops the chunk.
            byte[] decoded = Decoder.Decode(data);
            if (decoded == null) {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0) {
            string bitrateText = Encoding.ASCII.GetString(Connection.ConnectionState.RawPayload, 4 + nameLength, Connection.ConnectionState.RawPayload.Length - 4 - nameLength);
            // The text is in kbit/s, so it is multiplied by 1000. For example, "24" becomes 24000.
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(bitrateText) * 1000, Gardalor.Frames.Sound.GBitOrder.Default);
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0) {
            frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // The frame is null when no branch matched the codec name.
        FrameProviderBase3.PublishRawFrame(frame);
        base.RaiseSoundFrame(frame);
    }
    protected virtual void HandleMetadataChunk(byte[] data, bool isFrameEnd) {
        if (data == null || data.Length == 0) {
            return;
        }
    }
    protected virtual void HandleDataChunk(byte[] data) {
        if (data == null || data.Length == 0) {
            return;
        }
    }
}
