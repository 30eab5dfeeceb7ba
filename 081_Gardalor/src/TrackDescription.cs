/*
 * Serves as the base of a media track in an SDP answer. It holds the non-empty name used in
 * a=control, and subclasses supply the media section and the frame types they carry.
 */
using System;
using Gardalor.ClientServer.Rtsp.MediaSources;

internal abstract class TrackDescription
{
	public readonly string TrackName;

	public abstract string GetSdpDescription();

	public abstract bool SupportsFrameType(RtpFrameTypes rtpPayloadType);

	protected TrackDescription(string trackNameWithNumber)
	{
		if (string.IsNullOrEmpty(trackNameWithNumber))
		{
			throw new ArgumentNullException("trackNameWithNumber");
		}
		TrackName = trackNameWithNumber;
	}
}
