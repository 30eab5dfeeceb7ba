/*
 * Serves RTSP frames from a camera and asks it over HTTP, through CameraHttpClient, for the RTSP
 * port and stream path before connecting. Metadata chunks go to a detection helper that is built
 * on the first chunk, only while camera motion detection is enabled. ClearSources frees that
 * helper before the base cleanup runs.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using SyleBex_CoProi20DA1RP_DetectionHelper = Basic.Device.Alarm.Detection.OnvifDetectionHelper;

public class MotionDetectingStream : RtspFrameProvider
{
    private readonly ConnectionParameters _connectionParameters;
    private SyleBex_CoProi20DA1RP_DetectionHelper _onyx_CoProi20DA1RP_DetectionHelper;
    private readonly CameraHttpClient _streamingHelper;
	
    public MotionDetectingStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _connectionParameters = conParams;
        StreamOptions4.UseKeepAlive = true;
	    _streamingHelper = new CameraHttpClient(_connectionParameters);
    }

	protected override string GetMediaPath()
    {
	    // On the getcamera.cgi branch this makes an HTTP request on every call and returns null if
	    // the camera lists no path for the stream; otherwise it returns fixed live1.sdp or
	    // live2.sdp.
	    string rtspLink = _streamingHelper.GetStreamPath(SubParams.StreamType);
	    return rtspLink;
    }

	protected override int GetTcpPort()
	{
		// Returns 554 when the reply holds no port.
		return _streamingHelper.GetRtspPort();
	}

    protected override void OnMetadataData(Basic.Data.ByteDataChunk detectionData, bool isTimestampPresent, double timestamp)
    {
	    if (detectionData == null || !conParams.IsCamMDEnabled) 
		    return;
		
	    // The helper is built once and reused for later chunks until ClearSources sets it back to
	    // null.
	    if (_onyx_CoProi20DA1RP_DetectionHelper == null) 
	    {
		    _onyx_CoProi20DA1RP_DetectionHelper = new SyleBex_CoProi20DA1RP_DetectionHelper(_connectionParameters, 
			    OnMotionDetected, OnNoMotionDetected);
		    _onyx_CoProi20DA1RP_DetectionHelper.Initialize();
	    }
		
	    _onyx_CoProi20DA1RP_DetectionHelper.ProcessDetectionData(detectionData);
    }

    protected override void ClearSources()
    {
	    if (conParams.IsCamMDEnabled && _onyx_CoProi20DA1RP_DetectionHelper != null)
	    {
		    _onyx_CoProi20DA1RP_DetectionHelper.FreeResources();
		    _onyx_CoProi20DA1RP_DetectionHelper = null;
	    }
		
	    base.ClearSources();
    }
}
