using System;
using Gardalor;
using Gardalor.ClientServer.Rtsp.MediaSources;

class H265Track : MediaTrack
{
    public readonly IReferencedBytes VideoParameterSet;
    public readonly IReferencedBytes SequenceParameterSet;
    public readonly IReferencedBytes PictureParameterSet;

    public H265Track(IReferencedBytes vpsNalu, IReferencedBytes spsNalu, IReferencedBytes ppsNalu)
        : this()
    {
        VideoParameterSet = vpsNalu.CreateReferencedBytesCopy();
        SequenceParameterSet = spsNalu.CreateReferencedBytesCopy();
        PictureParameterSet = ppsNalu.CreateReferencedBytesCopy();
    }

    /// <summary>
    /// Leaves the three parameter sets null; GetSdpMediaDescription needs the other constructor.
    /// </summary>
    public H265Track()
        : base("trackID=0")
    {
    }

    #region Overrides of MediaTrack

    public override string GetSdpMediaDescription()
    {
        // Each set is Base64-encoded without its first four bytes, the length of the start code
        // SplitNalUnits keeps when mp2t is false.
        var vpsStr = Convert.ToBase64String(
            VideoParameterSet.Buffer, VideoParameterSet.Offset + 4,
            VideoParameterSet.Length - 4);
        var spsStr = Convert.ToBase64String(
            SequenceParameterSet.Buffer, SequenceParameterSet.Offset + 4,
            SequenceParameterSet.Length - 4);
        var ppsStr = Convert.ToBase64String(
            PictureParameterSet.Buffer, PictureParameterSet.Offset + 4,
            PictureParameterSet.Length - 4);

        // Uses dynamic payload type 98 with the 90 kHz video clock; the control attribute carries
        // the track name passed to the base constructor.
        return
            string.Format("m=video 0 RTP/AVP 98{0}", BytesReferencer.NewLine) +
            string.Format("a=control:{0}{1}", TrackName, BytesReferencer.NewLine) +
            string.Format("a=rtpmap:98 H265/90000{0}", BytesReferencer.NewLine) +
            string.Format("a=fmtp:98 sprop-vps={0};sprop-sps={1};sprop-pps={2}{3}", vpsStr, spsStr, ppsStr, BytesReferencer.NewLine);
    }

    public override bool SupportsFrameType(RtpFrameTypes frameType)
    {
        return ((frameType == RtpFrameTypes.H265I) || (frameType == RtpFrameTypes.H265P));
    }

    #endregion
}
