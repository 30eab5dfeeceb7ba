using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
// The camera's motion zones (credentials, address, port, the motion and no-motion callbacks; enabled once, then told
// each motion packet's header) are 006's MotionDetector2.
using AxisLegacyMotionDetector = MotionDetector2;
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
            var useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
            _itemProcessor = new H264VideoCodec(useNalUnitValidation);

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
        SetServerAndPort(80);

        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            auxiliaryText = "/GetStream.cgi?Video=0";
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = "/GetStream.cgi?Video=1";
        }

        // Only SubStream1 and SubStream2 get a path; any other stream type leaves Path2 empty and
        // the connection is refused here.
        if (string.IsNullOrEmpty(auxiliaryText))
        {
            return false;
        }

        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        // The motion detector is created only when camera motion detection is enabled;
        // ProcessMotionData checks the same flag before touching it.
        if (conParams.IsCamMDEnabled)
        {
			_motionDetector = new AxisLegacyMotionDetector(credentials, ipAddress, port, OnMotionDetected, OnNoMotionDetected);
			_isListenerValid = _motionDetector.EnableMotionDetection();
		}

		// Create a new persistent streamer object
        _parser = new VdgStreamReceiver(credentials,
                                        ipAddress,
                                        port, auxiliaryLabel,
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
                _parser.Cancel();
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
        _ctrlLeadingQueue = new VideoStreamDecoder(memoryManager);  
        _ctrlLeadingQueue.FrameReceived += PushFrame;
        
        // The receiver calls these four handlers as data arrives, until the token is cancelled.
        _parser.StartReceiving(ProcessSPS, ProcessPPS, ProcessAUChunk, ProcessMotionData, cancelToken);
    }

    private void ProcessSPS(byte[] sps)
    {
        _ctrlLeadingQueue.Submit(sps, true, _itemProcessor);
    }

    private void ProcessPPS(byte[] pps)
    {
	}

    private void ProcessAUChunk(byte[] au)
    {
    }

    private void ProcessMotionData(byte[] md)
    {
        // Motion data is ignored unless detection is enabled and the camera accepted the event
        // subscription at connect time.
        if (!conParams.IsCamMDEnabled || !_isListenerValid)
        {
            return;
        }

		_motionDetector.ApplyMotionMask(new ShortHeader(md, 0, md.Length));
	}
}
