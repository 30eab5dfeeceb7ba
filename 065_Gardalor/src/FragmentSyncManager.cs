/*
 * Keeps a cache of archive fragment responses around a moving playback time and reloads it in the
 * background. UpdateRequest sets the channel, endpoints and start time, then starts a load.
 * ObserveTime compares each observed time with bounds taken from the last load, and starts a new
 * load when the time nears their edges. Each load runs on a task that calls the receiver outside
 * the lock, then replaces the cached responses and bounds under _syncRoot. A non-null _pendingTask
 * marks a load in flight, and no second load starts until it clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.NewArchive;

internal class FragmentSyncManager
{
  private Task _pendingTask;
  /// <summary>
  /// Bounds sit at half (inner) and three quarters (outer) of the loaded span on each side of the
  /// load's start time. All four stay null until a load returns usable fragments.
  /// </summary>
  private DateTime? _forwardInnerBound;
  private DateTime? _forwardOuterBound;
  private DateTime? _backwardInnerBound;
  private DateTime? _backwardOuterBound;

  private DateTime _lastRequestTime;
  /// <summary>
  /// Set when UpdateRequest replaces the request during a load; it tells that load to drop its
  /// results and start the current request.
  /// </summary>
  private bool _restartPending;

  private FragmentRequest _currentRequest;
  private readonly List<ArchiveEndpoint> _endpoints;
  private readonly List<FragmentResponse> _responses;
  private readonly RemoteFragmentsReceiver _fragmentsReceiver;

  public FragmentSyncManager(RemoteFragmentsReceiver remoteArchivesFragmentsReceiver)
  {
    if (remoteArchivesFragmentsReceiver == null)
    {
      throw new ArgumentNullException("remoteArchivesFragmentsReceiver");
    }
    _fragmentsReceiver = remoteArchivesFragmentsReceiver;
    _endpoints = new List<ArchiveEndpoint>();
    _responses = new List<FragmentResponse>();
  }

  /// <summary>
  /// Minimum spacing, in milliseconds, handed to the interval check that gates the loads
  /// ObserveTime starts.
  /// </summary>
  private const double RequestIntervalMs = 60000.0;
  private const double OuterThreshold = 0.75;
  private const double InnerThreshold = 0.5;

  private readonly object _syncRoot = new object();

  public List<FragmentResponse> GetCachedResponses()
  {
    lock (_syncRoot)
    {
      // A copy is returned so callers can read it after the lock is released, even while a load
      // replaces the list.
      return new List<FragmentResponse>(_responses);
    }
  }

  public void ClearCachedResponses()
  {
    lock (_syncRoot)
    {
      _responses.Clear();
    }
  }

  public void UpdateRequest(FragmentRequest request, List<ArchiveEndpoint> endpoints)
  {
    bool isRestarted = false;
    lock (_syncRoot)
    {
      _endpoints.Clear();
      _endpoints.AddRange(endpoints);
      _currentRequest = new FragmentRequest(request.ChannelId, request.FromTime, request.Range);
      if (_pendingTask != null)
      {
        _restartPending = true;
        isRestarted = true;
      }
      // If a load is already pending this does nothing; the restart flag makes that load start the
      // new request when it finishes.
      StartRequest(_currentRequest.FromTime);
    }
    WaitForPendingRequest();
    // The earlier load only started this request's load when it finished, so that one is
    // waited for too.
    if (isRestarted)
    {
      WaitForPendingRequest();
    }
  }

  public void ObserveTime(DateTime time)
  {
    bool mustWait;
    lock (_syncRoot)
    {
      // When a refresh is needed but the interval check fails, no load starts, yet mustWait still
      // blocks on any load already pending.
      if (NeedsRefresh(time, out mustWait) &&
          SecurityConfig.IsIntervalElapsed(DateTime.Now, ref _lastRequestTime, RequestIntervalMs))
      {
        StartRequest(time);
      }
    }
    if (mustWait)
    {
      WaitForPendingRequest();
    }
  }

  private void StartRequest(DateTime time)
  {
    FragmentSyncManager.SyncWorkItem workItem = new FragmentSyncManager.SyncWorkItem();
    workItem.owner = this;
    // Only one load runs at a time; callers hold _syncRoot, so this check and the assignment below
    // cannot interleave.
    if (_pendingTask != null)
    {
      return;
    }
    workItem.request =
      new FragmentRequest(_currentRequest.ChannelId, time, _currentRequest.Range);
    _pendingTask = new Task(workItem.Execute, TaskCreationOptions.LongRunning);
    _pendingTask.Start();
  }

  private void WaitForPendingRequest()
  {
    Task waitingTask;
    lock (_syncRoot)
    {
      waitingTask = _pendingTask;
    }
    // The task is read under the lock but waited on outside it, since the load takes the same lock
    // to finish. The wait gives up after 60 seconds.
    if (waitingTask != null && !waitingTask.IsCompleted)
    {
      waitingTask.Wait(60000);
    }
  }

  private void LoadFragments(FragmentRequest request, List<ArchiveEndpoint> endpoints)
  {
    // The remote call runs without the lock, so observers and readers are not blocked while it
    // lasts.
    List<FragmentResponse> responses =
      _fragmentsReceiver.RequestFragments(request, endpoints);
    lock (_syncRoot)
    {
      if (_restartPending)
      {
        // The request changed while this load ran; its results are discarded and the current
        // request is started instead.
        _restartPending = false;
        _pendingTask = null;
        StartRequest(_currentRequest.FromTime);
        return;
      }
      // Bounds are cleared first, so a load with no usable fragments leaves them null and
      // NeedsRefresh stays false until a later load succeeds.
      ResetBounds();
      UpdateBounds(responses, request.FromTime);
      _responses.Clear();
      _responses.AddRange(responses);

      _pendingTask = null;
    }
  }

  private bool NeedsRefresh(DateTime time, out bool mustWait)
  {
    mustWait = false;
    if (!_forwardInnerBound.HasValue ||
        !_forwardOuterBound.HasValue ||
        !_backwardInnerBound.HasValue ||
        !_backwardOuterBound.HasValue)
    {
      return false;
    }

    // Example: a load from 12:00 with fragments from 11:00 to 14:00 gives inner bounds 11:30 and
    // 13:00 and outer bounds 11:15 and 13:30. At 12:30 nothing is needed, 13:10 needs a load, and
    // 13:40 also makes the caller wait.
    if (!((time < _backwardInnerBound) || (time > _forwardInnerBound)))
    {
      return false;
    }

    if (time > _forwardOuterBound || time < _backwardOuterBound)
    {
      mustWait = true;
    }

    return true;
  }

  private void UpdateBounds(IEnumerable<FragmentResponse> responses, DateTime time)
  {
    List<FragmentResponse> filtered =
      (from response in responses
        where !response.HasError &&
              response.Fragments.Any()
        select response).ToList();
    if (!filtered.Any())
    {
      return;
    }

    DateTime latestTime = filtered.Max((FragmentResponse response) =>
      response.Fragments.Max((RecordFragment fragment) => fragment.ToTimeUtc));
    DateTime earliestTime = filtered.Min((FragmentResponse response) =>
      response.Fragments.Min((RecordFragment fragment) => fragment.FromTimeUtc));
    // Spans are absolute distances from the load time to the latest fragment end and the earliest
    // fragment start, across all responses without errors.
    TimeSpan forwardSpan = (latestTime - time).Duration();
    TimeSpan backwardSpan = (earliestTime - time).Duration();
    _forwardInnerBound = new DateTime?(time + TimeSpan.FromTicks((long)(forwardSpan.Ticks * 0.5)));
    _forwardOuterBound = new DateTime?(time + TimeSpan.FromTicks((long)(forwardSpan.Ticks * 0.75)));
    _backwardInnerBound = new DateTime?(time - TimeSpan.FromTicks((long)(backwardSpan.Ticks * 0.5)));
    _backwardOuterBound = new DateTime?(time - TimeSpan.FromTicks((long)(backwardSpan.Ticks * 0.75)));
  }

  private void ResetBounds()
  {
    _forwardInnerBound = null;
    _forwardOuterBound = null;
    _backwardInnerBound = null;
    _backwardOuterBound = null;
  }

  private sealed class SyncWorkItem
  {
    public FragmentRequest request;
    public FragmentSyncManager owner;

    internal void Execute()
    {
      List<ArchiveEndpoint> endpoints;
      lock (this.owner._syncRoot)
      {
        // Endpoints are copied when the task runs, so they reflect the latest UpdateRequest; the
        // request time was fixed when the work item was made.
        endpoints = this.owner._endpoints.ToList<ArchiveEndpoint>();
      }
      this.owner.LoadFragments(this.request, endpoints);
    }
  }
}
