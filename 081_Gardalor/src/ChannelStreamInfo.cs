/*
 * Describes one requested channel stream: its channel, live or archive mode, speed, sound and
 * media tracks. The constructor is private, so instances come only from the two factories. The
 * parameterless factory gives plain defaults. The request factory checks the channel against the
 * repository, works out the sound flag and picks a video track from the channel's format. It adds
 * a G711 audio track only when sound is on.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.Config;

internal class ChannelStreamInfo : EventFrame
{
  /// <summary>
  /// GetTracks returns this list itself, so callers read and add to the same instance; Create fills
  /// it video first.
  /// </summary>
  private readonly List<MediaTrack> tracks = new List<MediaTrack>();
  private DateTime? archiveStart;
  private bool isArchiveLocked;
  private uint? frameLimit;
  private ushort? channelNumber;

  private ChannelStreamInfo()
  {
  }

  public Guid ChannelId
  {
    get;
    set;
  }

  public bool IsArchiveMode
  {
    get;
    set;
  }

  public double PlaybackSpeed
  {
    get;
    set;
  }

  public int SequenceNumber
  {
    get;
    set;
  }

  public bool IsLive
  {
    get;
    set;
  }

  public bool IsSoundOn
  {
    get;
    set;
  }

  public bool IsSubscribed
  {
    get;
    set;
  }

  public StreamTypes StreamType
  {
    get;
    set;
  }

  public ICollection<MediaTrack> GetTracks()
  {
    return this.tracks;
  }

  public DateTime? GetArchiveStart()
  {
    return this.archiveStart;
  }

  public void SetArchiveStart(DateTime? value)
  {
    this.archiveStart = value;
  }

  public bool GetIsArchiveLocked()
  {
    return this.isArchiveLocked;
  }

  public void SetIsArchiveLocked(bool value)
  {
    this.isArchiveLocked = value;
  }

  public uint? GetFrameLimit()
  {
    return this.frameLimit;
  }

  public void SetFrameLimit(uint? value)
  {
    this.frameLimit = value;
  }

  public DateTime? ArchiveEnd
  {
    get;
    set;
  }

  public ushort? GetChannelNumber()
  {
    return this.channelNumber;
  }

  public void SetChannelNumber(ushort? value)
  {
    this.channelNumber = value;
  }

  /// <summary>
  /// Defaults with no request: low stream, speed 1.0, subscribed, no tracks.
  /// </summary>
  public static ChannelStreamInfo Create()
  {
    return new ChannelStreamInfo()
    {
      StreamType = StreamTypes.Low,
      PlaybackSpeed = 1.0,
      IsSubscribed = true
    };
  }

  public static ChannelStreamInfo Create(
    RtspRequestParams request,
    IChannelRepository channelRepository)
  {
    IChannelDescription channel;
    // A missing or disabled channel becomes a bad-request error.
    if (!channelRepository.TryFindChannel(request, out channel))
      throw new RtspBadRequestException("Channel is disabled or channel id is incorrect");
    // Sound needs both the channel and the request to allow it, and in archive mode the channel
    // must also record sound. Example: channel on, request on, archive mode, recording off gives
    // false.
    bool soundOn = channel.IsSoundOn && request.IsSoundOn;
    if (request.IsArchiveMode)
      soundOn = soundOn && channel.IsSoundRecOn;
    // ArchiveEnd takes the request's start time; archive start, lock, frame limit and channel
    // number stay unset.
    ChannelStreamInfo info = new ChannelStreamInfo()
    {
      ChannelId = channel.Id,
      IsArchiveMode = request.IsArchiveMode,
      PlaybackSpeed = request.Speed,
      IsSoundOn = soundOn,
      IsSubscribed = request.IsForward,
      StreamType = request.StreamType,
      ArchiveEnd = request.StartTime
    };
    MediaTrack videoTrack;
    VideoStreamFormats format = channelRepository.GetChannelVideoStreamFormat(channel, request.StreamType);
    switch (format)
    {
      case VideoStreamFormats.Mjpeg:
        videoTrack = new MjpegVideoTrack("trackID=0");
        break;
      case VideoStreamFormats.H264:
        videoTrack = new H264VideoTrack("trackID=0", (string[]) null, (byte[]) null);
        break;
      case VideoStreamFormats.H265:
        videoTrack = new H265Track();
        break;
      // An unsupported format is only logged, and the info is still returned with an empty track
      // list even if the sound flag is true.
      default:
        LoggerFactory._3ArbD6kZ853SYTkN72WqjgeQPCo(string.Format("Not supported video format: {0}", (object) format));
        return info;
    }
    info.GetTracks().Add(videoTrack);
    // Audio is added only after a video track, so its id 1 follows video's 0.
    if (soundOn)
      info.GetTracks().Add(new G711AudioTrack("trackID=1"));
    return info;
  }
}
