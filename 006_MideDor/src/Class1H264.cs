/*
 * Three abstract providers turn camera data into frames for the FrameProviderBase3 pipeline. The
 * H.264 and MJPEG providers receive finished frames from their assembler through a handler set in
 * the constructor. That handler publishes each frame and then pushes it to the base. Their
 * OpenStream only resets state and starts new stream ids. The RTSP provider first opens a session
 * through a tunnel client on the address port, and on failure through a second client on port 554.
 * PlaybackLoop then gives that session one callback for video chunks and one for audio chunks:
 * video chunks are gathered into whole units and split on start codes, and each audio chunk is
 * wrapped in a frame type chosen from the session's audio encoding name.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Utils;
using Basic.Deprecated;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using ParameterStringParser = ResponseParser;

/// <summary>
/// Base for H.264 sources: subclasses feed data into Frames, and the frames it completes come back
/// through OnH264Frame.
/// </summary>
public abstract class H264StreamProvider2 : FrameProviderBase3 { // Монитор предоставления потоков от IP-камеры Ganz.
    protected H264FrameAssembler3 Frames = new H264FrameAssembler3();

    public H264StreamProvider2(
        ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Without this handler, frames completed by the assembler would reach neither the
        // raw-frame channel nor the pipeline.
        Frames.FrameReceived = new H264FrameAssembler3.FrameReceivedHandler(OnH264Frame);
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        // The frame is published through the static method first and only then pushed into this
        // provider's own pipeline.
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Drops partial data left from a previous session, so that it is not joined to the first
        // bytes of the new stream.
        Frames.Reset();

        // A new id per open keeps this session's frames apart from earlier ones, and timestamps
        // restart from zero; this method makes no connection and always returns true.
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }
}

public abstract class MjpegStreamProvider6 : FrameProviderBase3
{ // Монитор предоставления потоков от IP-камеры Ganz.
    protected MjpegFrameAssembler Sink;

    public MjpegStreamProvider6(
        ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // memoryManager must already be set by the base constructor, because the assembler is
        // built with it here.
        Sink = new MjpegFrameAssembler(memoryManager);
        Sink.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Unlike the H.264 provider, the assembler is not reset here, so any bytes it still holds
        // carry into the new session.
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }
}

public abstract class RtspH264StreamProvider : RtspVideoFrameProvider { // Монитор предоставления потоков от IP-камеры Ganz.
    protected RtspSessionBase6 RtspClient;

    /// <summary>
    /// Assembler gathers video payload chunks until a marker closes a unit; Chunker regroups G.711
    /// audio to the granularity of RawG711UFrame.
    /// </summary>
    protected ChunkAccumulator Assembler = new ChunkAccumulator();
    protected G711Decoder Chunker =
        new G711Decoder(RawG711UFrame.Granularity());

    public RtspH264StreamProvider(
        ConnectionParameters conParams, SubStreamParameters subParams) : base(
        conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // The base opens first, which is where StreamId and the other per-session state used by
        // the callbacks are set up.
        base.OpenStream(token);

        Assembler.Reset();

        bool connected = false;
        try {
            // The port comes from the configured address; if the address has no port, "80" is
            // used.
            port = int.Parse(NetworkAddressHelper.GetAddressPart(
                conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
            // Audio is requested from the camera only when sound is turned on.
            RtspStreamType rst = RtspStreamType.VideoOnly;
            if (conParams.IsSoundOn) {
                rst = RtspStreamType.VideoAndAudio;
            }
            RtspClient = new RtspTunnelBufferedClient(conParams.Login,
                conParams.Password, rst, host, port, Path2,
                conParams.IsNarrow, conParams.IsIpv6Enabled);
            // An exception here is logged and leaves connected false, so the second attempt below
            // still runs.
            connected = RtspClient.StartSession();
        } catch (Exception ex) {
            Logger.WriteExceptionInfo(ex,
                "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }
        if (!connected) {
            try {
                // The failed first client is stopped before being replaced; an error while
                // stopping is only logged, so the second attempt is not blocked.
                if (RtspClient != null) {
                    RtspClient.StopSession();
                    RtspClient = null;
                }
            } catch (Exception ex) {
                Logger.Log(ex.Message);
            }
            // The second attempt always uses the fixed RTSP port 554 and a different client type.
            port = 554;
            RtspStreamType rst = RtspStreamType.VideoOnly;
            if (conParams.IsSoundOn) {
                rst = RtspStreamType.VideoAndAudio;
            }
            RtspClient = new RtspConfiguredVideoClient(conParams.Login,
                conParams.Password, rst, host, port, Path2,
                conParams.IsNarrow, conParams.IsIpv6Enabled);
            try {
                connected = RtspClient.StartSession();
            } catch (Exception ex) {
                Logger.WriteExceptionInfo(ex,
                    "Ошибка при подключении к камере по RTP over TCP, сейчас будет выполнена попыка подключения по RTP over UDP.");
            }
        }
        // False when both attempts fail; in that case RtspClient still holds the second client.
        return connected;
    }

    protected override void ClearSources()
    {
        try {
            // On an error while stopping, the reference is still cleared before the exception is
            // rethrown, so a later call does not retry the same client.
            if (RtspClient != null) {
                RtspClient.StopSession();
                RtspClient = null;
            }
        } catch (Exception) {
            RtspClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Video and audio payloads from the session reach OnVideoData and OnAudioData; the token
        // goes to the session with them.
        RtspClient.StartReceiving(

            new Action<byte[], bool>(OnVideoData),
            new Action<byte[], bool>(OnAudioData),
            token);
    }

    private void OnVideoData(byte[] data, bool marker)
    {
        // A null or empty chunk throws away the partly assembled unit, so no damaged frame is
        // built from it.
        if (data == null || data.Length == 0) {
            Assembler.Reset();
            return;
        }

        // Append returns null while a unit is still incomplete and the joined bytes once the
        // marker closes it.
        byte[] assembled = Assembler.Append(data, marker);

        if (assembled != null) {
            // One unit can hold several NAL units, so it is cut at each H.264 start code, and each
            // non-empty piece goes to the sink on its own.
            var parts = ChunkAccumulator.SplitOnPattern(assembled,
            FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

            foreach (var part in parts) {
                if (part != null && part.Length != 0) {
                    FrameSink.ProcessBuffer(part, 0, part.Length, StreamId, ref startTicks);
                }
            }
        }

    }

    private void OnAudioData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0) {
            return;
        }

        // AudioConfig layout: a 4-byte length, then the encoding name in UTF-8, then ASCII format
        // parameters; for example, with name "AAC" the length is 3, the name fills bytes 4 to 6
        // and the parameters begin at byte 7.
        int nameLength = BitConverter.ToInt32(RtspClient.StreamState.AudioConfig, 0);
        string encodingName = System.Text.Encoding.UTF8.GetString(RtspClient.StreamState.AudioConfig, 4, nameLength).Trim();

        RawSoundFrame frame = null;

        // The name is matched against each supported encoding without regard to case.
        if (string.Compare(encodingName, EncodingFormats.AAC.ToString(), true) == 0) {
            var formatParameters = System.Text.Encoding.ASCII.GetString(RtspClient.StreamState.AudioConfig, 4 + nameLength,
              RtspClient.StreamState.AudioConfig.Length - 4 - nameLength);
            // config is read as a hexadecimal number; the SizeLength, IndexLength and
            // IndexDeltaLength values below are read as decimal.
            int samlen = int.Parse(ParameterStringParser.GetFieldValue(formatParameters, "config", new char[] {
        '='
      }, new char[] {
        ';'
      }), System.Globalization.NumberStyles.AllowHexSpecifier); // Первая буква в описании параметра - config.

            int fpsLenLen = int.Parse(ParameterStringParser.GetFieldValue(formatParameters, "SizeLength", new char[] {
        '='
      }, new char[] {
        ';'
      })); // В представлении ffmpeg параметр называется SizeLength.

            int idxLenLen = int.Parse(ParameterStringParser.GetFieldValue(formatParameters, "IndexLength", new char[] {
        '='
      }, new char[] {
        ';'
      })); // В представлении ffmpeg параметр называется IndexLength.

            int idxDeltaLenLen = int.Parse(ParameterStringParser.GetFieldValue(formatParameters, "IndexDeltaLength", new char[] {
        '='
      }, new char[] {
        ';'
      })); // В представлении ffmpeg параметр называется IndexDeltaLength.

            // bitrate is optional: if it is missing or not a number, TryParse leaves 0.
            int bitrate = 0;
            int.TryParse(ParameterStringParser.GetFieldValue(formatParameters, "bitrate", new char[] {
        '='
      }, new char[] {
        ';'
      }), out bitrate); // Первая буква в описании параметра - bitrate.

            frame = new RawRTPAACFrame(
                memoryManager.CreateReferencedBytesFrom(data), samlen, idxDeltaLenLen, idxLenLen, fpsLenLen, bitrate);
        } else if (string.Compare(encodingName, EncodingFormats.G711U.ToString(), true) == 0) {
            // When Decode returns null, no frame is pushed for this chunk.
            byte[] decoded = Chunker.Decode(data);
            if (decoded == null) {
                return;
            }
            frame = new RawG711UFrame(
           memoryManager.CreateReferencedBytesFrom(decoded));
        } else if (string.Compare(encodingName, EncodingFormats.G711A.ToString(), true) == 0) {
            byte[] decoded = Chunker.Decode(data);
            if (decoded == null) {
                return;
            }
            frame = new RawG711AFrame(
           memoryManager.CreateReferencedBytesFrom(decoded));
        } else if (string.Compare(encodingName, EncodingFormats.G726.ToString(), true) == 0) {
            var formatParameters = System.Text.Encoding.ASCII.GetString(RtspClient.StreamState.AudioConfig, 4 + nameLength,
              RtspClient.StreamState.AudioConfig.Length - 4 - nameLength);
            // The whole parameter string is read as a number in kilobits; for example, "32" gives
            // 32000.
            frame = new RawG726Frame(
           memoryManager.CreateReferencedBytesFrom(data), int.Parse(formatParameters) * 1000, GBitOrder.Msb); // В Gan-е порядок MSB.
        } else if (string.Compare(encodingName, EncodingFormats.AMR.ToString(), true) == 0) {
            frame = new RawGSMAMRFrame(
           memoryManager.CreateReferencedBytesFrom(data));
        }

        // An encoding that matches none of the names above leaves frame null, and the chunk is
        // dropped.
        if (frame == null) return;
        FrameProviderBase3.PublishRawFrame(frame);

        base.PushSoundFrame(frame);
    }
}
