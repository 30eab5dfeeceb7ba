/// <summary>
/// The Content-type of the SET_PARAMETER requests HoneywellMPEGRtspController sends on the session
/// (the camera's XML elements <PingRsp/>, <GPIOAlarmSettings/>, <LocalDeviceConfiguration>...).
/// </summary>
public abstract partial class SdpTrackParser
{
	public string ContentType
	{
		get { return "text/xml"; }
	}
}
