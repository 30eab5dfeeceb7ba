using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Vidigi.Basic.Video;
using System;
using System.Threading;

/// <summary>
/// Provides real-time frame chunk streaming for IP cameras
/// </summary>
public class VideoFormatStreamProvider : CameraStreamBase
{
    /// <summary>
    /// Holds the per-format chunk processor; it stays null when the stream format is none of H.264,
    /// MJPEG or MPEG-4.
    /// </summary>
    readonly VideoCodec2 _itemProcessor;

    VideoStreamDecoder _ctrlLeadingQueue;
    VdgStreamReceiver _parser;
    AxisLegacyMotionDetector _motionDetector;
    bool _isListenerValid;
    byte[] _nalUnitHeaders;

    /// <summary>
    /// Initializes an instance of the <see cref="VideoFormatStreamProvider"/> class
    /// </summary>
    /// <param name="conParams">Connection parameters</param>
    /// <param name="subParams">Substream parameters</param>
	public VideoFormatStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The three format checks are independent, so exactly one branch runs for a known format
        // and none for any other, leaving both fields null.
        if (subParams.StreamFormat == VideoStreamFormats.H264)
        {
            var useNalUnitValidation = ReadIni<bool>("usenalunitvalidation", false);
            _itemProcessor = new NalUnitValidator(useNalUnitValidation);

            // Set NAL headers for SPS, PPS, and AU
            _nalUnitHeaders = new byte[] { 1, 3, 2 };
        }

        if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            _itemProcessor = new PlainVideoCodec();

            // Set the JPEG header
            _nalUnitHeaders = new byte[] { 4 };
        }

        if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
        {
            _itemProcessor = new RawVideoCodec();

            // Set NAL headers for SPS, PPS, and AU
            _nalUnitHeaders = new byte[] { 1, 3, 2 };
        }
    }

	protected override bool OpenStream(CancellationToken cancelToken)
	{
        // Sets the default HTTP port 80 before the stream path and URI are built from
        // _camHostPort.
        SetDefaults(80);

        if (subParams.StreamType == StreamTypes.SubStream1)
        {
            auxiliaryText = "/GetStream.cgi?Video=0";
        }
        else if (subParams.StreamType == StreamTypes.SubStream2)
        {
            auxiliaryText = "/GetStream.cgi?Video=1";
        }

        // Only SubStream1 and SubStream2 get a path; any other stream type leaves Path2 empty and
        // the connection is refused here.
        if (string.IsNullOrEmpty(auxiliaryText))
        {
            return false;
        }

        ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, _camHostPort, auxiliaryText);

        // The motion detector is created only when camera motion detection is enabled;
        // ProcessMotionData checks the same flag before touching it.
        if (conParams.IsCamMDEnabled)
        {
			_motionDetector = new AxisLegacyMotionDetector(credentials, ipAddress, _camHostPort, UpdateMotionAreas, MotionAreaNotFound);
			_isListenerValid = _motionDetector.EnableCamMovingEvent();
		}

		// Create a new persistent streamer object
        _parser = new VdgStreamReceiver(credentials,
                                        ipAddress,
                                        _camHostPort, ContentBase,
                                        conParams.IsNarrow,
                                        VdgStreamType.VideoOnly,
                                        _nalUnitHeaders);

		// Connect to the stream URI
		return _parser.Connect();
	}

    protected override void ClearSources()
    {
        try
        {
            if (_parser != null)
            {
                _parser.Disconnect();
                _parser = null;
            }
        }
        catch (Exception)
        {
            _parser = null;
            // The receiver reference is dropped even when Disconnect throws, so a later start
            // never reuses a half-closed receiver; the exception still propagates.
            throw;
		}
	}
    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        // The frame source is created here rather than at connect time, so each streaming run gets
        // a fresh source bound to the current processor.
        _ctrlLeadingQueue = new VideoStreamDecoder(_itemProcessor, 30);  
        _ctrlLeadingQueue.RawVideoFrameContentProduced += ReceiveFrame;
        
        // The receiver calls these four handlers as data arrives, until the token is cancelled.
        _parser.StartReceiving(ProcessSPS, ProcessPPS, ProcessAUChunk, ProcessMotionData, cancelToken);
    }

    private void ProcessSPS(ByteDataChunk sps)
    {
        _ctrlLeadingQueue.AddItem(sps, true, _itemProcessor);
    }

    private void ProcessPPS(ByteDataChunk pps)
    {
	}

    private void ProcessAUChunk(ByteDataChunk au)
    {
    }

    private void ProcessMotionData(ByteDataChunk md)
    {
        // Motion data is ignored unless detection is enabled and the camera accepted the event
        // subscription at connect time.
        if (!conParams.IsCamMDEnabled || !_isListenerValid)
        {
            return;
        }

		_motionDetector.ReportMotion(new ShortHeader(md.Buffer, md.BeginOffset, md.Length));
	}
}
