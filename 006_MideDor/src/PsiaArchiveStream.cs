#region

using ArchiveStreamBase = ArchiveFrameSourceBase;
using RtspRequestBase = RtspPlayRequest;
using CgiQueryParameters = IPlayRange;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using Gardalor.IpDevices.Storage.Archive;

using MideDor.DevCon.PSIA.Archive;

#endregion

/// <summary>
///     Represents an archive stream which operates using a PSIA (Physical Security Interoperability Alliance) protocol extended for Rtsp/Rtp.
/// </summary>
/// <remarks>
///     Provides access to archive fragments which can be played back.
/// </remarks>
public class PsiaArchiveStream : ArchiveStreamBase
{
    #region Fields

    /// <summary>
    ///     The playback speeds supported by a device.
    /// </summary>
    public static readonly double[] SpeedSteps = { 0.25, 0.5, 1d, 2d, 4d };

    /// <summary>
    ///     The interval in seconds which is used in order to determine archive fragments.
    /// </summary>
    private const int PollIntervalSeconds = 2;

    /// <summary>
    ///     The archive track of the channel.
    /// </summary>
    protected ServiceEndpoint2 srvMgr;

    /// <summary>
    ///     The archive fragments found last.
    /// </summary>
    private List<PsiaArchiveFragment> archiveFragments;

    /// <summary>
    ///     The device client.
    /// </summary>
    private PsiaDeviceClient deviceClient;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PsiaArchiveStream"/> class.
    /// </summary>
    /// <param name="conParams">
    /// The connect params.
    /// </param>
    /// <param name="archiveSubParams">
    /// The archive parameters.
    /// </param>
    public PsiaArchiveStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        // The archive's video format, which its RTSP archive base chose and nothing here names: H.264 (as built archive streams set it).
        this.StreamOptions4.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Requests the archive track from the specified camera.
    /// </summary>
    /// <param name="cancellationToken">
    /// The cancellation token.
    /// </param>
    /// <returns>
    /// <c>true</c> if a stream initialization is successful;<c>false</c> otherwise.
    /// </returns>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // The archive track and device client are created before the base initialization runs,
        // because base code may call GetTrackId and GetArchiveFragments, which read both fields.
        var channelProvider = this.CreateStreamInfo();
        this.srvMgr = channelProvider.GetArchiveTrack();
        this.deviceClient = this.CreateDeviceClient();

        return base.OpenStream(cancellationToken);
    }

    /// <summary>
    /// Creates the channel provider.
    /// </summary>
    /// <returns>
    /// The <see cref="PsiaChannelProvider"/> instance.
    /// </returns>
    protected virtual PsiaChannelProvider CreateStreamInfo()
    {
        return new PsiaChannelProvider(this.conParams, null);
    }

    /// <summary>
    /// Creates the device client.
    /// </summary>
    /// <returns>
    /// The <see cref="PsiaDeviceClient"/>.
    /// </returns>
    protected virtual PsiaDeviceClient CreateDeviceClient()
    {
        return new PsiaDeviceClient(this.conParams, null);
    }

    /// <summary>
    /// Gets the Track ID.
    /// </summary>
    /// <returns>
    /// The track ID.
    /// </returns>
    protected override int GetTcpPort()
    {
        // The port of the archive track endpoint is reported as the track ID.
        return this.srvMgr.Port;
    }

    /// <summary>
    /// Gets the RTSP URI part which contains absolute path.
    /// </summary>
    /// <returns>
    /// The RTSP URI.
    /// </returns>
    protected override string GetMediaPath()
    {
        // The index comes from the base class and must be within the list stored by the most
        // recent GetArchiveFragments call.
        var curArchiveFragment = this.archiveFragments[this.FragmentIndex];
        // Play times are held in universal time and converted to the device clock, since the media
        // path is built from device times.
        DateTime levelStartDateTime = this.deviceClient.ToDeviceTime(this.ActualStartTime);
        DateTime levelEndDateTime = this.deviceClient.ToDeviceTime(this.ActualEndTime);

        return curArchiveFragment.GetMediaPath(levelStartDateTime, levelEndDateTime);
    }

    /// <summary>
    /// Creates the RTSP request for the specified settings.
    /// </summary>
    /// <param name="settings">
    /// The archive stream settings.
    /// </param>
    /// <returns>
    /// The <see cref="RtspRequest"/>.
    /// </returns>
    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings settings)
    {
        // The range is converted to device time in the same way as in GetRtspUri, so the path and
        // the request agree on the same interval.
        DateTime levelStartDateTime = this.deviceClient.ToDeviceTime(this.ActualStartTime);
        DateTime levelEndDateTime = this.deviceClient.ToDeviceTime(this.ActualEndTime);
        return new RtspRequestBase(settings, this.tcpClientFactory, levelStartDateTime, levelEndDateTime, this.ScaleText, (string)null, (CgiQueryParameters)null);
    }

    /// <summary>
    /// Gets the playback speed with respect to direction.
    /// </summary>
    /// <returns>
    /// The playback speed.
    /// </returns>
    protected override string GetScale()
    {
        return this.GetSpeed(this.ArchiveSubParams.Speed);
    }

    /// <summary>
    /// Gets the archive fragments.
    /// </summary>
    /// <param name="startDateTime">
    /// The start date time.
    /// </param>
    /// <param name="endDateTime">
    /// The end date time.
    /// </param>
    /// <returns>
    /// A list of archive fragments.
    /// </returns>
    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startDateTime, DateTime endDateTime)
    {
        // The typed list is kept for GetRtspUri, and a copy is returned so that changes made by
        // the base class do not touch it.
        this.archiveFragments = this.deviceClient.SearchArchiveFragments(this.srvMgr, startDateTime, endDateTime, null);
        return new List<ArchiveFragment>(this.archiveFragments);
    }

    /// <summary>
    /// Gets the time span which is used in order to determine archive fragments.
    /// </summary>
    /// <returns>
    /// The <see cref="TimeSpan"/>.
    /// </returns>
    protected override TimeSpan GetFrameDuration()
    {
        // The base class uses this value as the interval for refreshing the fragment list.
        return new TimeSpan(0, 0, PollIntervalSeconds);
    }

    /// <summary>
    /// Gets the speed string from the specified value.
    /// </summary>
    /// <param name="speedValue">
    /// The speed value.
    /// </param>
    /// <returns>
    /// The speed string.
    /// </returns>
    private string GetSpeed(double speedValue)
    {
        // This picks the step nearest to the requested speed. On a tie the lower step wins because
        // the comparison is strict. For example, 3.0 is as far from 2 as from 4, so it becomes 2,
        // and 0.1 becomes 0.25.
        int nearestSpeedIndex = 0;
        double difference = Math.Abs(speedValue - SpeedSteps[nearestSpeedIndex]);
        for (int i = 1; i < SpeedSteps.Length; i++)
        {
            double diff = Math.Abs(speedValue - SpeedSteps[i]);
            if (diff < difference)
            {
                difference = diff;
                nearestSpeedIndex = i;
            }
        }

        double nearestSpeed = SpeedSteps[nearestSpeedIndex];
        // A backward direction is sent as a negative speed, for example -2.00.
        if (this.ArchiveSubParams.Forward == false)
        {
            nearestSpeed *= -1;
        }

        // A fixed culture keeps the decimal point a dot, so 0.5 becomes "0.50" on any system
        // locale.
        return nearestSpeed.ToString("F2", new CultureInfo("en-US"));
    }
    #endregion
}
