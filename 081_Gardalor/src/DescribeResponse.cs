/*
 * Builds the RTSP 200 reply to DESCRIBE. It joins every track's SDP text into the body, after
 * headers for the sequence number, content base, content type and length.
 */
using System.Collections.Generic;
using System.Linq;
// ReSharper disable once CheckNamespace

class DescribeResponse : RtspResponseBase
{
	private readonly string contentBase;
	private readonly IEnumerable<TrackDescription> tracks;

	public DescribeResponse(string contentBase, int cSeq, IEnumerable<TrackDescription> tracks) : base(cSeq)
	{
		this.contentBase = contentBase;
		this.tracks = tracks;
	}

	public override string Serialize()
	{
		var sdp = tracks.Aggregate(string.Empty,
			(string current, TrackDescription track) => current + track.GetSdpDescription());


		// Content-Length is the character count of the joined SDP, so no tracks gives 0.
		return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Content-Base: {2}{0}Content-Type: {3}{0}Content-Length: {4}{0}{0}{5}",
			NalUnitSplitter.LineBreak, CSeq, contentBase, "application/sdp", sdp.Length, sdp);
	}
}
