/*
 * Runs a camera stream that turns MJPEG handling on, creates motion-detection and I/O helpers, and
 * passes both helpers to the frame processor it builds. The constructor creates the helpers.
 * InitializeStream initializes detection when camera motion detection is enabled, and it reads the
 * MJPEG resolution before the base initialization runs. ApplyMjpegResolution then writes that
 * resolution into the RTSP video track's codec info. ReleaseResources frees the helpers under the
 * same flags. Three receiver classes wrap incoming byte ranges in one reused ByteDataChunk and
 * pass it to up to two callbacks.
 */
using System;
using System.Windows;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.Detection;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.IO;
using MideDor.DevCon.Melnonex.Cam.Releases._3xxx;
using MideDor.DevCon.Surveon.Models;

public class SyleBexStream: CameraStreamBase
{
    /// <summary>
    /// Set only when the sub-stream format is MJPEG; ApplyMjpegResolution throws if it is still
    /// null for an MJPEG stream.
    /// </summary>
    protected StreamResolution _mjpegResolution;
    protected SyleBex_DetectionHelper _detectionHelper;
    protected SyleBex_IOHelper _ioHelper;
    private readonly StreamUrlBuilder _urlBuilder;

    public SyleBexStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Called in the constructor, so it runs for every instance, whatever the sub-stream
        // format.
        DynacolorStreamConfig.EnableMjpeg(true);
        // Created in every case, but Initialize is called only when camera motion detection is
        // enabled, and FreeResources is called under the same condition.
        _detectionHelper = new SyleBex_DetectionHelper(
                                                                 ConParams, OnMotionDetected,
                                                                 OnMotionStopped);
        // Created in every case; freed in ReleaseResources only when I/O processing is on.
        _ioHelper = new SyleBex_IOHelper(OnIoStateChanged, 1);
        _urlBuilder = new StreamUrlBuilder(conParams);
    }
    protected override bool InitializeStream()
    {
        SetDefaultPort(80);
        if (ConParams.IsCamMDEnabled)
        {
            _detectionHelper.Initialize();
        }

        if (SubParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            // Resolved here, before base.InitializeStream, so the value is already stored when the
            // base initialization runs.
            _mjpegResolution = _urlBuilder.GetMjpegResolution(SubParams.StreamType);
        }
        return base.InitializeStream();
    }

    protected override string GetStreamPath()
        => _urlBuilder.GetStreamPath(SubParams.StreamType);
    protected override int GetRtspPort()
        => _urlBuilder.GetPort(SurveonPortType.RTSP);

    protected override FrameProcessorBase CreateFrameProcessor()
        => new SyleBexFrameProcessor(
                                           ReferencedBytesFactory,
                                           _detectionHelper,
                                           _ioHelper);

    protected override void ApplyMjpegResolution()
    {
        if (SubParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            // The negotiated video track must carry MjpegCodecInfo; any other codec info ends the
            // connection with an exception.
            if (!(_rtspSession.GetVideoTrack().CodecInfo is
                    MjpegCodecInfo codecInfo))
            {
                throw new ConnectionException("Кодек не соответствует ожидаемому(MJPEG)");
            }

            if (_mjpegResolution != null)
            {
                // The track's reported size is replaced by the width and height from the URL
                // builder's resolution for this stream type.
                codecInfo.Width = _mjpegResolution.GetWidth();
                codecInfo.Height = _mjpegResolution.GetHeight();
            }
            else
            {
                throw new ConnectionException("Ошибка при получении разрешения видеопотока кодека MJPEG");
            }
        }
        // The base step runs for every format, after the MJPEG adjustment.
        base.ApplyMjpegResolution();
    }

    protected override void ReleaseResources()
    {
        if (ConParams.IsCamMDEnabled && _detectionHelper != null)
        {
            _detectionHelper.FreeResources();
        }
        if (ConParams.IsIOProcessingOn && _ioHelper != null)
        {
            _ioHelper.FreeResources();
        }
        base.ReleaseResources();
    }
}

/// <summary>
/// OnChunkReceived points one shared ByteDataChunk at the received slice and copies no bytes, so
/// each callback gets the same instance. A callback that keeps it sees its fields overwritten by
/// the next chunk.
/// </summary>
public class RawChunkFrameReceiver: ChunkParserBase
{
    public Action<ByteDataChunk> FrameReceived;
    public Action<ByteDataChunk> AuxFrameReceived;

    private readonly ByteDataChunk _chunk = new ByteDataChunk();

    public RawChunkFrameReceiver(IBytesMemoryManager memoryManager) : base(memoryManager, null)
    {
    }

    protected override void OnChunkReceived(byte[] buffer, int offset, int length)
    {
        _chunk.Buffer = buffer;
        _chunk.BeginOffset = offset;
        _chunk.Length = length;

        // FrameReceived is called before AuxFrameReceived, and each one is called only if it is
        // set.
        if (FrameReceived != null)
        {
            FrameReceived(_chunk);
        }
        if (AuxFrameReceived != null)
        {
            AuxFrameReceived(_chunk);
        }
    }
}

internal class JpegChunkFrameReceiver: JpegScannerBase
{
    private int _frameStart;
    public Action<ByteDataChunk> FrameReceived;
    public Action<ByteDataChunk> AuxFrameReceived;

    private readonly ByteDataChunk _chunk = new ByteDataChunk();

    public JpegChunkFrameReceiver(IBytesMemoryManager memoryManager) : base(memoryManager)
    {
    }

    protected override void ScanForJpegEnd()
    {
        // The frame is first assumed to be the last 81 bytes. For example, with _bufferLength
        // 1000, _frameStart is 919, and bytes 917 and 918 must be the JPEG end-of-image marker FF
        // D9.
        _frameStart = _bufferLength - 81;

        if (_buffer[_frameStart - 2] != 0xFF
            || _buffer[_frameStart - 1] != 0xD9)
        {
            // If those bytes are not FF D9, the frame starts just after the first end marker in
            // the buffer. For example, a marker found at 500 gives _frameStart 502 and a 498-byte
            // chunk.
            _frameStart = ByteSearch.IndexOf(
                   _buffer, JpegEndMarker, 0, _bufferLength) + 2;
        }

        _chunk.Buffer = _buffer;
        _chunk.BeginOffset = _frameStart;
        _chunk.Length = _bufferLength - _frameStart;
        // The buffered length is cut back to the frame start, so the bytes just delivered drop out
        // of the buffered data; the chunk still refers to the same array.
        _bufferLength = _frameStart;

        if (FrameReceived != null)
        {
            FrameReceived(_chunk);
        }
        if (AuxFrameReceived != null)
        {
            AuxFrameReceived(_chunk);
        }
    }
}

/// <summary>
/// Works the same way as RawChunkFrameReceiver: one reused chunk, FrameReceived called before
/// AuxFrameReceived, but built on ChunkReceiverBase.
/// </summary>
public class ChunkFrameReceiver: ChunkReceiverBase
{
    public Action<ByteDataChunk> FrameReceived;
    public Action<ByteDataChunk> AuxFrameReceived;

    private readonly ByteDataChunk _chunk = new ByteDataChunk();

    public ChunkFrameReceiver(IBytesMemoryManager memoryManager) : base(memoryManager)
    {
    }

    protected override void OnChunkReceived(byte[] buffer, int offset, int length)
    {
        _chunk.Buffer = buffer;
        _chunk.BeginOffset = offset;
        _chunk.Length = length;

        if (FrameReceived != null)
        {
            FrameReceived(_chunk);
        }
        if (AuxFrameReceived != null)
        {
            AuxFrameReceived(_chunk);
        }
    }
}

/// <summary>
/// Keeps the detection and I/O helpers that SyleBexStream.CreateFrameProcessor passes in, so it
/// shares them with the stream.
/// </summary>
internal class SyleBexFrameProcessor: FrameProcessorBase
{
    private readonly SyleBex_DetectionHelper _detectionHelper;
    private readonly SyleBex_IOHelper _ioHelper;

    public SyleBexFrameProcessor(IBytesMemoryManager memoryManager, SyleBex_DetectionHelper detectionHelper, SyleBex_IOHelper ioHelper) : base(memoryManager)
    {
        _detectionHelper = detectionHelper;
        _ioHelper = ioHelper;
    }
}
