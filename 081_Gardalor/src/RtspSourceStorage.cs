/*
 * Pools RTSP sources under one lock so that requests for the same channel share one source.
 * ReadFrame finds or creates a pooled source and waits on it outside the lock. It then returns the
 * source's current state object. ParseFrames finds the source again by reference to that same
 * object and opens a session on it, so it needs a value returned by ReadFrame. Pooled sources are
 * removed through RemoveSource, which is attached to their event, and Dispose detaches and
 * disposes them all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rtsp.MediaFormat.H264;
using Gardalor.Config;
using Gardalor.ImageCaching;

internal class RtspSourceStorage : IDisposable, IFrameReader
{
  /// <summary>
  /// Passed to every created source and used for each wait.
  /// </summary>
  private readonly int sourceTimeout;
  private readonly IChannelRepository channelRepository;
  private readonly _5k7Dznhs7emphlO5hSH9eAz6UPP archiveFramesReceiverFactory;
  private readonly FrameDecodingService frameDecodingService;
  private bool isDisposed;
  /// <summary>
  /// Every read and change happens under syncRoot.
  /// </summary>
  private readonly List<RtspSource> sources = new List<RtspSource>();
  private readonly object syncRoot = new object();

  public RtspSourceStorage(
    int sourceTimeout,
    IChannelRepository rtspServerConfigsProvider,
    _5k7Dznhs7emphlO5hSH9eAz6UPP archiveFramesReceiverFabric,
    FrameDecodingService frameDecodingService)
  {
    if (rtspServerConfigsProvider == null)
      throw new ArgumentNullException("rtspServerConfigsProvider");
    if (archiveFramesReceiverFabric == null)
      throw new ArgumentNullException("archiveFramesReceiverFabric");
    if (frameDecodingService == null)
      throw new ArgumentNullException("frameDecodingService");
    this.sourceTimeout = sourceTimeout;
    this.channelRepository = rtspServerConfigsProvider;
    this.archiveFramesReceiverFactory = archiveFramesReceiverFabric;
    this.frameDecodingService = frameDecodingService;
  }

  /// <summary>
  /// Repeat calls return early; exceptions are logged rather than rethrown. Cleared sources are
  /// disposed here.
  /// </summary>
  public void Dispose()
  {
    try
    {
      lock (this.syncRoot)
      {
        if (this.isDisposed)
          return;
        this.isDisposed = true;
        foreach (RtspSource pooled in this.sources.ToArray())
        {
          // The handler is detached before disposal, so the source can no longer reach
          // RemoveSource through it.
          pooled._T5nUcDalteNiaOpGNQrxv1AGDOL0L2PG -= new Action<RtspSource>(this.RemoveSource);
          pooled.Dispose();
        }
        this.sources.Clear();
      }
    }
    catch (Exception ex)
    {
      Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "Rtsp(890)");
    }
  }

  public EventFrame ReadFrame(
    IBytesMemoryManager memoryManager,
    RtspRequestParams requestParams,
    Guid sourceId,
    uint? frameLimit,
    ushort? channelNumber)
  {
    RtspSourceStorage.SourceMatchFilter filter = new RtspSourceStorage.SourceMatchFilter();
    filter.requestParams = requestParams;
    filter.sourceId = sourceId;
    RtspSource source;
    lock (this.syncRoot)
    {
      this.ThrowIfDisposed();
      // The first source in list order that accepts this request and source id is reused.
      source = this.sources.FirstOrDefault<RtspSource>(new Func<RtspSource, bool>(filter.Matches));
      bool mustRecreate = false;
      // A source already positioned elsewhere in the archive is replaced whenever the requested
      // start differs from its current position; the old one stays with its other clients.
      if (source != null && filter.requestParams.IsArchiveMode)
      {
        DateTime? currentStart = source.CurrentState?._bRPKSDIN46nxAirC2kzLFWQAbAu;
        DateTime? requestedStart = filter.requestParams.StartTime;
        // A null current state is unequal to any non-null requested start, so it also forces a new
        // source.
        if (currentStart != requestedStart)
          mustRecreate = true;
      }
      if (mustRecreate)
      {
        this.sources.Remove(source);
        source = null;
      }
      if (source == null)
      {
        source = new RtspSource(filter.requestParams, this.channelRepository, memoryManager, this.archiveFramesReceiverFactory, this.frameDecodingService, this.sourceTimeout, filter.sourceId, frameLimit, channelNumber);
        // A new source is reset, attached to RemoveSource and pooled, all before anyone waits on
        // it.
        source.ResetState();
        source._T5nUcDalteNiaOpGNQrxv1AGDOL0L2PG += new Action<RtspSource>(this.RemoveSource);
        this.sources.Add(source);
      }
    }
    // This runs outside the lock, so a slow source does not hold up other callers, and the pool
    // may change meanwhile.
    source._iBMmdlDzsl80rf06fsFs68taipo(this.sourceTimeout);
    return source.CurrentState;
  }

  public RtspSource ReadFrameInfo(
    IBytesMemoryManager memoryManager,
    RtspRequestParams requestParams,
    Guid sourceId)
  {
    // This source is not pooled or attached to RemoveSource and has no frame limit or channel
    // number. The storage never disposes it, and ParseFrames cannot find it.
    RtspSource ch = new RtspSource(requestParams, this.channelRepository, memoryManager, this.archiveFramesReceiverFactory, this.frameDecodingService, this.sourceTimeout, sourceId, new uint?(), new ushort?());
    ch.ResetState();
    ch._iBMmdlDzsl80rf06fsFs68taipo(this.sourceTimeout);
    return ch;
  }

  public IBinaryStreamReader ParseFrames(
    EventFrame streamInfo,
    ReadOnlyCollection<ConfiguredMediaTrack> tracks,
    IBytesMemoryManager memoryManager)
  {
    RtspSourceStorage.StreamMatchFilter filter = new RtspSourceStorage.StreamMatchFilter();
    filter.streamInfo = streamInfo;
    lock (this.syncRoot)
    {
      this.ThrowIfDisposed();
      RtspSource source = this.sources.FirstOrDefault<RtspSource>(new Func<RtspSource, bool>(filter.IsSameStream));
      // No pooled source holds this exact state object, for example one built by ReadFrameInfo or
      // one removed from the pool.
      if (source == null)
        throw new ArgumentOutOfRangeException("mediaSourceInfo");
      source.ResetState();
      // The session is created while the lock is still held.
      return source.CreateSession(tracks, memoryManager);
    }
  }

  private void RemoveSource(RtspSource source)
  {
    lock (this.syncRoot)
    {
      // The source is disposed even when it is no longer in the list.
      if (this.sources.Contains(source))
        this.sources.Remove(source);
      source.Dispose();
    }
  }

  private void ThrowIfDisposed()
  {
    if (this.isDisposed)
      throw new ObjectDisposedException("Rtsp->Source Storage");
  }

  private sealed class SourceMatchFilter
  {
    public RtspRequestParams requestParams;
    public Guid sourceId;

    internal bool Matches(RtspSource source)
    {
      return source.CanReceiveChannel(this.requestParams, this.sourceId);
    }
  }

  private sealed class StreamMatchFilter
  {
    public EventFrame streamInfo;

    internal bool IsSameStream(RtspSource source)
    {
      // This compares references, so an equal but distinct frame object never matches.
      return (object) source.CurrentState == (object) this.streamInfo;
    }
  }
}
