using System;
using System.Collections.Generic;
using System.Text;

public abstract class AudioVideoFrameProvider : H264FrameProviderBase3 {
    protected bool IsRealTimeMode;
    protected RtspClient3 Connection;
    protected bool UseUdp = true;
    protected bool UseRtcp = true;
    protected bool UseSecureChannel = true;
    protected bool UseSequenceCheck = true;
    protected G711Decoder Decoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
    public AudioVideoFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    /// <summary>
    /// Chooses which RTSP streams to request from the sound and camera motion-detection settings,
    /// resets the base state, then opens the interleaved session. Sound on with MD on requests
    /// video, audio and metadata. Sound off with MD on requests video and metadata.
    /// </summary>
    protected override bool InitializeSession(System.Threading.CancellationToken token) {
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
        // The base call resets the H.264 assembler, stream ids and timestamps before any media can
        // arrive.
        base.InitializeSession(token);
        try {
            Connection = new InterleavedRtspSession(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, UseRtcp, IsRealTimeMode, UseUdp, UseSequenceCheck, UseSecureChannel, conParams.IsIpv6Enabled);
            return Connection.RunHandshake();
        } catch (Exception ex) {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}",ex.ToString()));
            return false;
        }
    }
    protected override void CloseConnection() {
        try {
            if (Connection != null) {
                Connection.Stop();
                Connection = null;
            }
        } catch (Exception) {
            throw;
        }
    }
    protected override void StartFrameReceiving(System.Threading.CancellationToken token) {
        Connection.ReceiveMedia(HandleVideoChunk, HandleSoundChunk, HandleMetadataChunk, HandleDataChunk, token);
    }
    /// <summary>
    /// Splits the chunk after each H.264 start code so the assembler receives whole NAL units.
    /// </summary>
    protected virtual void HandleVideoChunk(byte[] data, bool isFrameEnd) {
        if (data == null || data.Length == 0) {
            return;
        }
        List<byte[]> parts = RtpFrameAssembler.SplitAfterDelimiter(data, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
        if (parts.Count > 0) {
            // Every piece but the last is passed with the end flag false, so only the final piece
            // can close the access unit. An empty split passes nothing.
            for (int i = 0; i < parts.Count - 1; ++i) {
                Assembler.Process(parts[i], 0, parts[i].Length, false, StreamId, ref FrameTimestamp);
            }
            Assembler.Process(parts[parts.Count - 1], 0, parts[parts.Count - 1].Length, isFrameEnd, StreamId, ref FrameTimestamp);
        }
    }
    /// <summary>
    /// Wraps an RTP audio chunk into a sound frame of the codec named in RawPayload.
    /// </summary>
    protected virtual void HandleSoundChunk(byte[] data, bool isFrameEnd) {
        if (data == null || data.Length == 0) {
            return;
        }
        // RawPayload is laid out as a 4-byte name length in machine byte order, then the UTF-8
        // codec name, then codec-specific text (AAC fmtp or G.726 kbit/s).
        byte[] payload = Connection.ConnectionState.RawPayload;
        if (payload == null || payload.Length < 4) {
            return;
        }
        int nameLength = BitConverter.ToInt32(payload, 0);
        // This rejects a negative length or one that runs past the buffer, so the later GetString
        // calls stay in range.
        if (nameLength < 0 || nameLength > payload.Length - 4) {
            return;
        }
        string codecName = Encoding.UTF8.GetString(Connection.ConnectionState.RawPayload, 4, nameLength).Trim();
        Gardalor.Frames.Sound.RawSoundFrame frame = null;
        if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0) {
            // Everything after the name is treated as the fmtp parameter list, formatted as
            // key=value pairs separated by ';'.
            string fmtp = Encoding.ASCII.GetString(Connection.ConnectionState.RawPayload, 4 + nameLength, Connection.ConnectionState.RawPayload.Length - 4 - nameLength);
            // config is hex, and int.Parse throws if it or the size and index fields are absent.
            // bitrate is optional and stays 0 when missing or unparsable.
            int config = int.Parse(StringHelper.GetFieldValue(fmtp, "config", new char[] {'='}, new char[] {';'}), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(StringHelper.GetFieldValue(fmtp, "SizeLength", new char[] {'='}, new char[] {';'}));
            int indexLength = int.Parse(StringHelper.GetFieldValue(fmtp, "IndexLength", new char[] {'='}, new char[] {';'}));
            int indexDeltaLength = int.Parse(StringHelper.GetFieldValue(fmtp, "IndexDeltaLength", new char[] {'='}, new char[] {';'}));
            int bitrate = 0;
            int.TryParse(StringHelper.GetFieldValue(fmtp, "bitrate", new char[] {'='}, new char[] {';'}), out bitrate);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.PCMU.ToString(), true) == 0) {
            // Both G.711 variants go through the same decoder. A null result means no complete
            // output yet, and the chunk is dropped.
            byte[] decodedU = Decoder.Decode(data);
            if (decodedU == null) {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedU));
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.PCMA.ToString(), true) == 0) {
            byte[] decodedA = Decoder.Decode(data);
            if (decodedA == null) {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedA));
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0) {
            string bitrateText = Encoding.ASCII.GetString(Connection.ConnectionState.RawPayload, 4 + nameLength, Connection.ConnectionState.RawPayload.Length - 4 - nameLength);
            // The trailing text is kbit/s, so "32" becomes 32000 bit/s. Non-numeric text makes
            // int.Parse throw.
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(bitrateText) * 1000, Gardalor.Frames.Sound.GBitOrder.Default);
        } else if (string.Compare(codecName, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0) {
            frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // Reached with a null frame when the codec name matches none of the branches.
        FrameProviderBase3.PublishRawFrame(frame);
        base.RaiseSoundFrame(frame);
    }
    /// <summary>
    /// Metadata and data chunks are accepted and discarded. Only the empty check runs.
    /// </summary>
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
