/// <summary>
/// Binds a track description to the two byte channel numbers stored as RtpChannel and RtcpChannel.
/// </summary>
internal class TrackReference
{
	public readonly TrackDescription Track;

	public readonly byte RtpChannel;

	public readonly byte RtcpChannel;

	public TrackReference(TrackDescription trackActualDescription, byte rtpPayloadTypeNumber, byte dataChannelNumber)
	{
		Track = trackActualDescription;
		RtpChannel = rtpPayloadTypeNumber;
		RtcpChannel = dataChannelNumber;
	}
}
