/*
 * Archive playback stream over RTSP that plays only at normal speed. The constructor fixes H.264
 * video, a TCP-only connection and the default bit order. The overrides give the base class the
 * fragment search, the "/Storage" media path, a one-second frame duration and a "1.000" scale.
 */
using System;
using System.Collections.Generic;

using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp.Rtsp;
using ArchiveStreamBase = ArchiveFrameSourceBase;

internal class ArchiveStream : ArchiveStreamBase
{
    #region Static Constants

    /// <summary>
    /// Only normal speed is offered, matching the fixed scale returned by GetScale.
    /// </summary>
    public static readonly double[] PlaybackRates = new[] { 1d };

    #endregion

    #region Constructors and Destructors

    public ArchiveStream(
        ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        this.StreamOptions4.VideoFormat = VideoStreamFormats.H264;
        this.StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        // No setting of these two stands in any file, nor what they switch (README):
        // this.StreamOptions4.SetIsSmallResponsesConvertationEnabled(false);
        // this.StreamOptions4.SetIsMinClientEmulationEnabled(true);
        this.StreamOptions4.BitOrder = default(GBitOrder);
    }

    #endregion

    #region Methods

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startDate, DateTime endDate)
    {
        // Uses the same start, poll and stop search as ArchiveFragmentProvider4, with a new search
        // object for each call.
        return new ArchiveFragmentSearch(this.ConParams).SearchFragments(startDate, endDate);
    }

    protected override string GetMediaPath()
    {
        return "/Storage";
    }

    protected override TimeSpan GetFrameDuration()
    {
        return TimeSpan.FromSeconds(1);
    }

    protected override string GetScale()
    {
        return "1.000";
    }

    #endregion
}
