/*
 * Describes an H.264 video track that keeps handles to the SPS and PPS parameter sets, made with
 * CreateReferencedBytesCopy, and builds the SDP fmtp line from them. It accepts I, P and B H.264
 * frames.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;
using Gardalor;
using System;

internal class H264VideoTrack : MediaTrack
{
    public readonly IReferencedBytes SpsBuffer;
    public readonly IReferencedBytes PpsBuffer;

    public H264VideoTrack(string trackNameWithNumber = "trackID=0", IReferencedBytes spsPacket = null, IReferencedBytes ppsPacket = null)
        : base(trackNameWithNumber)
    {
        // Either parameter may be null, but GetSdpMediaDescription reads both buffers, so it needs
        // both set.
        if (spsPacket != null)
            SpsBuffer = spsPacket.CreateReferencedBytesCopy();
        if (ppsPacket != null)
            PpsBuffer = ppsPacket.CreateReferencedBytesCopy();
    }

    public override string GetSdpMediaDescription()
    {
        // Offset + 5 skips the same 4-byte prefix stripped below plus the one-byte NAL header,
        // landing where profile-level-id begins.
        uint profileLevel = BytesHelper.ReadProfileLevelId(SpsBuffer.Buffer, SpsBuffer.Offset + 5, BitConverter.IsLittleEndian);
        // X2 only pads to at least two hex digits, so a 24-bit value such as 0x42E01F prints as
        // 42E01F.
        string profileLevelId = profileLevel.ToString("X2");
        // Each parameter set is Base64-encoded without its 4-byte prefix, and the two are joined
        // by a comma for sprop-parameter-sets.
        string sps = Convert.ToBase64String(SpsBuffer.Buffer, SpsBuffer.Offset + 4, SpsBuffer.Length - 4);
        string pps = Convert.ToBase64String(PpsBuffer.Buffer, PpsBuffer.Offset + 4, PpsBuffer.Length - 4);
        string mediaDescription = string.Format(
            "m=video 0 RTP/AVP 96{0}" +
            "a=control:{1}{0}" +
            "a=rtpmap:96 H264/90000{0}" +
            "a=fmtp:96 profile-level-id={2};sprop-parameter-sets={3},{4}{0}", 
            "\r\n", TrackName, profileLevelId, sps, pps);

        return mediaDescription;
    }

    public override bool SupportsFrameType(RtpFrameTypes frameType)
    {
        return ((frameType == RtpFrameTypes.H264I) || (frameType == RtpFrameTypes.H264P) || (frameType == RtpFrameTypes.H264B));
    }
}
