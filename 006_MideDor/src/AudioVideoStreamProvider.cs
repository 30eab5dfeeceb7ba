/*
 * Receives MPEG-4 video and, when sound is enabled, audio over an RTSP session and turns both into
 * frames. OpenStream runs the base reset first, then builds and starts the session. PlaybackLoop
 * then hands OnVideoDataReceived and OnSoundDataReceived to the session as callbacks, so
 * OpenStream must have succeeded before it runs. Video payloads are gathered by the NAL
 * accumulator, split on MPEG-4 start codes and fed to the inherited MPEG-4 assembler. Audio
 * payloads are wrapped in a frame type chosen from the codec name in the session's audio decoder
 * config. ClearSources stops the session and drops it.
 */
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

public abstract class AudioVideoStreamProvider : Mpeg4StreamProvider {
    protected RtspStreamSession rtspSession;
    protected NalUnitAccumulator frameSplitter = new NalUnitAccumulator();
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());
    public AudioVideoStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override bool OpenStream(CancellationToken token) {
        base.OpenStream(token);
        frameSplitter.Reset();
        // The RTSP port is fixed at 554 here, overwriting any value set before this point.
        port = 554;
        if (conParams.IsSoundOn) {
            rtspSession = new RtspStreamSession(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, true, conParams.IsIpv6Enabled);
        }
        else {
            rtspSession = new RtspStreamSession(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, true, conParams.IsIpv6Enabled);
        }
        return rtspSession.StartSession();
    }
    protected override void ClearSources() {
        try {
            if (rtspSession != null) {
                rtspSession.StopSession();
                rtspSession = null;
            }
        }
        catch (Exception) {
            // The field is cleared even when stopping fails, so a later call does not try to stop
            // the same session again; the exception still propagates.
            rtspSession = null;
            throw;
        }
    }
    protected virtual void OnVideoDataReceived(byte[] data, bool marker) {
        // Null or empty input resets the accumulator, which discards any partly gathered frame
        // instead of joining it to later data.
        if (data == null || data.Length == 0) {
            frameSplitter.Reset();
            return;
        }
        byte[] chunk = frameSplitter.AppendChunk(data, marker);
        // AppendChunk returns null until it has a chunk to hand over. startTicks is passed by
        // reference, so the reader may update it for each pushed piece.
        if (chunk != null) {
            List<byte[]> frames = NalUnitAccumulator.SplitOnMarkerChecked(chunk, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
            foreach (byte[] frame in frames) {
                if (frame != null && frame.Length != 0) {
                    RtspMpeg4Reader.PushData(frame, 0, frame.Length, StreamId, ref startTicks);
                }
            }
        }
    }
    protected virtual void OnSoundDataReceived(byte[] data, bool marker) {
        if (data == null || data.Length == 0) {
            return;
        }
        // AudioDecoderConfig starts with a 32-bit name length, read in machine byte order by
        // BitConverter. The UTF-8 codec name follows, and the ASCII parameter text fills the rest.
        // The config is read again for every packet.
        int nameLength = BitConverter.ToInt32(rtspSession.State.AudioDecoderConfig, 0);
        string codecName = Encoding.UTF8.GetString(rtspSession.State.AudioDecoderConfig, 4, nameLength).Trim();
        RawSoundFrame soundFrame = null;
        if (string.Compare(codecName, EncodingFormats.Mpeg4ES.ToString(), true) == 0) {
            string parameters = Encoding.ASCII.GetString(rtspSession.State.AudioDecoderConfig, 4 + nameLength, rtspSession.State.AudioDecoderConfig.Length - 4 - nameLength);
            // Parameters are key=value pairs separated by semicolons. config is hexadecimal, so
            // config=1408 gives 0x1408 = 5128, while the length fields are parsed as decimal.
            int config = int.Parse(FieldParser.GetFieldValue(parameters, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(FieldParser.GetFieldValue(parameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(FieldParser.GetFieldValue(parameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(FieldParser.GetFieldValue(parameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // bitrate is optional: TryParse leaves 0 when the value is missing or not a number.
            int.TryParse(FieldParser.GetFieldValue(parameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            soundFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(codecName, EncodingFormats.Pcma.ToString(), true) == 0) {
            // A null result from the decoder means there is no output for this payload, and
            // nothing is published.
            byte[] decoded = g711Decoder.Decode(data);
            if (decoded == null) {
                return;
            }
            soundFrame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        }
        else if (string.Compare(codecName, EncodingFormats.Adpcm4Dvi.ToString(), true) == 0) {
            string bitrateText = Encoding.ASCII.GetString(rtspSession.State.AudioDecoderConfig, 4 + nameLength, rtspSession.State.AudioDecoderConfig.Length - 4 - nameLength);
            // The parameter text is read as a rate in thousands, so "32" becomes 32000.
            soundFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(bitrateText) * 1000, GBitOrder.LittleEndian);
        }
        else if (string.Compare(codecName, EncodingFormats.AmrNb.ToString(), true) == 0) {
            soundFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // Payloads for any other codec name are dropped. An accepted frame is published through
        // the static base method and also pushed to this provider's sound output.
        if (soundFrame == null) return;
        FrameProviderBase3.PublishRawFrame(soundFrame);
        base.PushSoundFrame(soundFrame);
    }
    protected override void PlaybackLoop(CancellationToken token) {
        // Blocks until the session's streaming returns. rtspSession must already have been created
        // by OpenStream.
        rtspSession.StartStreaming(new Action<byte[], bool>(OnVideoDataReceived), new Action<byte[], bool>(OnSoundDataReceived), token);
    }
}
