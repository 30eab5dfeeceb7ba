/*
 * Builds the RTSP 200 reply to PLAY: CSeq and Session headers, then one RTP-Info header that gives
 * each track's URL, RTP sequence number and RTP timestamp.
 */
using System.Collections.Generic;
using System.Linq;
// ReSharper disable once CheckNamespace

class PlayResponse : RtspResponseBase
{
	private readonly string url;
	private readonly int session;
	private readonly IEnumerable<PlayResponse.RtpInfo> rtpInfos;

	public PlayResponse(string url, int cSeq, int session, IEnumerable<PlayResponse.RtpInfo> rtpInfos) :
		base(cSeq)
	{
		this.session = session;
		this.rtpInfos = rtpInfos;
		this.url = url;
	}

	public override string Serialize()
	{
		var rtpInfoLine = rtpInfos.Aggregate(string.Empty, AppendRtpInfo);
		return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Session: {2}{0}{3}{0}{0}",
			NalUnitSplitter.LineBreak, CSeq, session, rtpInfoLine);
	}

	/// <summary>
	/// Aggregate callback: the first entry opens the header with "RTP-Info: " and later ones are
	/// joined by commas. For example, tracks a and b on base U give "RTP-Info:
	/// url=U/a;seq=1;rtptime=90,url=U/b;seq=2;rtptime=80".
	/// </summary>
	private string AppendRtpInfo(string current, PlayResponse.RtpInfo info)
	{
		return current + (current == string.Empty ? "RTP-Info: " : ",") +
		       string.Format("url={0};seq={1};rtptime={2}", url + "/" + info.track.TrackName, info.sequenceNumber, info.timestamp);
	}

	internal class RtpInfo
	{
		public readonly TrackDescription track;
		public uint timestamp;
		public ushort sequenceNumber;

		public RtpInfo(TrackDescription track, uint timestamp, ushort sequenceNumber)
		{
			this.track = track;
			this.timestamp = timestamp;
			this.sequenceNumber = sequenceNumber;
		}
	}
}
