/*
 * Describes an H.264 video track whose SDP carries the SPS and PPS inline, so a client can decode
 * without in-band parameter sets. Both sets are taken in the constructor and read again each time
 * the SDP is built.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Rtsp.MediaSources;

internal class H264TrackDescription : TrackDescription
{
	public readonly IReferencedBytes SpsBytes;

	public readonly IReferencedBytes PpsBytes;

	public H264TrackDescription(string trackNameWithNumber, IReferencedBytes sps, IReferencedBytes pps)
		: base(trackNameWithNumber)
	{
		// The track holds its own references from CreateReferencedBytesCopy, so the caller keeps
		// ownership of the sps and pps it passed.
		SpsBytes = sps.CreateReferencedBytesCopy();
		PpsBytes = pps.CreateReferencedBytesCopy();
	}

	/// <summary>
	/// The mask keeps the low 24 bits of the 32-bit value read at offset 4, and "X2" pads to at
	/// least two hex digits. For example, 0x42001F prints as 42001F. Dynamic payload type 96 is
	/// bound to H264 with a 90 kHz clock by the rtpmap line.
	/// </summary>
	public override string GetSdpDescription()
	{
		// The first four bytes of each parameter set are skipped and excluded from the Base64;
		// profile-level-id is the three bytes after the SPS's NAL header (RFC 6184).
		return $"v=0{NalUnitSplitter.LineBreak}s=Macroscop{NalUnitSplitter.LineBreak}a=range:npt=0-{NalUnitSplitter.LineBreak}m=video 0 RTP/AVP 96{NalUnitSplitter.LineBreak}a=control:{TrackName}{NalUnitSplitter.LineBreak}a=rtpmap:96 H264/90000{NalUnitSplitter.LineBreak}a=fmtp:96 profile-level-id={(ByteHelper.ReadInteger(SpsBytes.Buffer, SpsBytes.Offset + 4, !BitConverter.IsLittleEndian) & 0xFFFFFF).ToString("X2")};sprop-parameter-sets={Convert.ToBase64String(SpsBytes.Buffer, SpsBytes.Offset + 4, SpsBytes.Length - 4)},{Convert.ToBase64String(PpsBytes.Buffer, PpsBytes.Offset + 4, PpsBytes.Length - 4)}{NalUnitSplitter.LineBreak}";
	}

	public override bool SupportsFrameType(RtpFrameTypes rtpPayloadType)
	{
		// The zero value of RtpFrameTypes is accepted as well as H264P.
		if (rtpPayloadType == default(RtpFrameTypes) || rtpPayloadType == RtpFrameTypes.H264P)
		{
			return true;
		}
		return false;
	}
}
