/*
 * Copies selected RtpSubscription fields into a plain object with public fields, and the
 * parameterless constructor leaves every field at its default.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class RtpSubscriptionSnapshot
{
	public int PayloadType;

	public int Ssrc;

	public int Channel;

	public byte[] PrependedBytes;

	public bool PrependOnNewSequence;

	public RtpSubscriptionSnapshot()
	{
	}

	public RtpSubscriptionSnapshot( RtpSubscription item )
	{
		PayloadType = item.PayloadType;

		Ssrc = item.Duration;

		Channel = item.Channel;

		// This assigns the array reference, so the snapshot shares the subscription's Payload
		// bytes.
		PrependedBytes = item.Payload;

		PrependOnNewSequence = item.IsStartOfFrame;
	}
}
