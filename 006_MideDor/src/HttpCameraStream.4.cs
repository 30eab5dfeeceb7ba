/*
 * Gets the HTTP port, the RTSP port and the stream path for a camera stream by probing the device
 * over HTTP. The RTSP lookup calls the HTTP lookup first. So each RTSP port request makes two
 * probes: one to the device root, then one to a network settings page on the port that was found.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor;
using Gardalor.StreamDissectors;

using HD_DissectorControl = Gardalor.HiDefinition.HD_DissectorControl;

internal class HttpCameraStream : CameraStreamBase
{
    public HttpCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

    [System.Runtime.CompilerServices.SpecialNameAttribute]
    protected override int GetHttpPort()
    {
        return PortProbe.DetectHttpPort(credentials, string.Format("http://{0}/", conParams.Address));
    }

    protected override int GetRtspPort()
    {
        return PortProbe.DetectRtspPort(credentials, string.Format("http://{0}:{1}{2}", Host, GetHttpPort(), "/network.html"));
    }

    protected override string GetStreamPath()
    {
        string result = null;

        switch (subParams.StreamType)
	    {
	        case StreamTypes.Primary:
                {
                    result = "/main";
                    break;
                }
            case StreamTypes.Secondary:
                {
                    result = "/sub";
                    break;
                }
	    }

    	// Stream types other than primary and secondary match no case, so null is returned.
    	return result;
    }
}
