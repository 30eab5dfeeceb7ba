/*
 * Plays back archived SD card video as a camera stream, starting at a requested time. OpenStream
 * resolves the start time and starts the fragment provider. PlaybackLoop downloads fragments one
 * at a time, ProcessFragment feeds their chunks to the decoder, and OnRawFrame stamps each decoded
 * frame and hands it to the pacer. The SD card reader is shared with the provider, so changing its
 * order here changes what the provider lists.
 */
using System;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.SD;
using Basic.Exceptions;
using Basic.Parsing;

internal class ArchiveSubStreamReader : CameraStreamBase
{
  private readonly ArchiveSubStreamParameters _archiveSubStreamParams;
  private readonly SdCardArchiveReader _archiveReader;
  private readonly FramePacer _framePacer;
  private readonly ArchiveRecordsProviderBase _recordsProvider;
  private readonly VideoCodec2 _frameSettings;
  private VideoStreamDecoder _videoSource;
  private DateTime _startTime;
  private DateTime _fragmentStartTime;
  /// <summary>
  /// Holds the time offset of the chunk submitted last; OnRawFrame adds it to _fragmentStartTime,
  /// so it is set before each Submit.
  /// </summary>
  private TimeSpan _frameOffset;
  /// <summary>
  /// Makes only the first fragment after OpenStream seek to _startTime; it is turned off when the
  /// start time could not be resolved.
  /// </summary>
  private bool _needSeek;

  public ArchiveSubStreamReader(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
    : base(conParams, subParams)
  {
    this._archiveSubStreamParams = subParams;
    this._archiveReader = new SdCardArchiveReader(conParams);
    this._framePacer = new FramePacer(subParams.Speed, new FramePacer.FrameDelivery(this.DeliverFrame));
    this._recordsProvider = new FragmentListProvider(conParams, this._archiveReader);
    this._frameSettings = new NalUnitValidator(false);
  }

  protected override bool OpenStream(CancellationToken b)
  {
    this._needSeek = true;
    this._startTime = this.GetStartTime();
    this._recordsProvider.Start(this._startTime);
    return true;
  }

  protected override void ClearSources()
  {
    this._recordsProvider.Stop();
  }

  protected override void PlaybackLoop(CancellationToken b)
  {
    this._videoSource = new VideoStreamDecoder(this.memoryManager);
    this._videoSource.FrameReceived += new Action<RawVideoFrame>(this.OnRawFrame);
    MediaFileHandle storageFragment = default(MediaFileHandle);
    while (!b.IsCancellationRequested && !this.isRunning)
    {
      // DownloadNext fills storageFragment. Running out of files ends playback with an exception,
      // and so does cancellation below, so this loop never returns normally.
      if (this._recordsProvider.DownloadNext(ref storageFragment) == DownloadStatus.NoMoreFiles)
        throw new EndOfArchiveException("No more files to download.");
      using (storageFragment)
      {
        this._fragmentStartTime = storageFragment.GetRecord().GetStartTime();
        this.ProcessFragment(storageFragment);
      }
    }
    throw new EndOfArchiveException("Archive substream canceled.");
  }

  private static FrameBase OpenFile(MediaFileHandle b)
  {
    try
    {
      return FrameFactory.Create(b.GetStream());
    }
    catch (Exception ex)
    {
      ErrorLogger.LogError(string.Format("MP4 file not parsed {0}.", (object) b.GetRecord().GetFilePath()));
      return null;
    }
  }

  /// <summary>
  /// Resolves the requested time in ascending order. If no fragment follows that time, the reader
  /// switches to descending order, seeking is turned off and the requested time is returned
  /// unchanged.
  /// </summary>
  private DateTime GetStartTime()
  {
    DateTime b = this._archiveSubStreamParams.StartTime;
    this._archiveReader.SetDescending(false);
    try
    {
      return ArchiveTimeResolver.ResolveStartTime(b, this._archiveReader);
    }
    catch (EndOfArchiveException ex)
    {
      this._needSeek = false;
      this._archiveReader.SetDescending(true);
      DateTime dateTime = b;
      return dateTime;
    }
  }

  private void ProcessFragment(MediaFileHandle b)
  {
    PendingChunk chunk = default(PendingChunk);
    FrameBase frame = ArchiveSubStreamReader.OpenFile(b);
    if (frame == null)
      return;
    if (this._archiveReader.IsDescending())
      this._startTime = b.GetRecord().GetStartTime();
    using (frame)
    {
      if (this._needSeek)
      {
        // Offset into the first fragment. For example, a start of 10:02:30 in a fragment beginning
        // at 10:00:00 seeks 2:30.
        TimeSpan p2 = this._startTime - b.GetRecord().GetStartTime();
        if (p2 != TimeSpan.Zero)
          frame.Seek(p2);
        this._needSeek = false;
      }
      while (frame.ReadFrame(ref chunk) != ContentLevel.ReadFrameStatus.EndOfStream)
        this.PushChunk(chunk.Data, chunk.Time, true);
    }
    // After a fragment read in descending order, the provider restarts in ascending order from
    // that fragment's end time.
    if (!this._archiveReader.IsDescending())
      return;
    this._recordsProvider.Stop();
    this._archiveReader.SetDescending(false);
    DateTime time = b.GetRecord().GetEndTime();
    this._recordsProvider.Start(time);
  }

  private void PushChunk(ByteDataChunk b, TimeSpan c, bool e)
  {
    this._frameOffset = c;
    this._videoSource.Submit(b, true, this._frameSettings);
  }

  private void OnRawFrame(RawFrame b)
  {
    b.TimeStamp = this._fragmentStartTime + this._frameOffset;
    DateTime timeStamp = b.TimeStamp;
    DateTime startTime = this._startTime;
    // Frames before the start time are dropped. The rest go to the pacer, which delivers them
    // through DeliverFrame at the configured speed.
    if (timeStamp < startTime)
      return;
    this._framePacer.Enqueue(b);
  }
}
