/// <summary>
/// Kind of media an RTP channel of an RTSP session carries.
/// </summary>
public enum RtpChannelType
{
	Video,
	Audio,
	OutputSound,
	Metadata
}
