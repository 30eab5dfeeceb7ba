/*
 * Counts streams in flight and turns each StopStream call into a load ratio: the streams active
 * before the stop divided by the number stopped. Evaluate uses that ratio to raise Limit, set the
 * throttled flag and raise Throttled after repeated overload, or to step Limit back toward 1 after
 * repeated low ratios. While throttled, Evaluate changes nothing until the active count reaches
 * zero in StopStream or ResetStreams, which clear the flag and raise Drained.
 */
using System;
using System.Linq;

internal partial class ConcurrencyLimiter : Gardalor.IService, IMediaStreamController, DataQueryCallback
{
  private const double RecoveryMargin = 0.1;
  private const uint OverloadConfirmations = 2;
  private const uint RecoveryConfirmations = 3;
  private const uint MaxRecoverySteps = 10;
  private const double LimitDecrement = 0.5;
  private const double LimitDecayFactor = 0.8;
  private const double MaxLimit = 10.0;
  private const double OverloadThreshold = 1.2;
  private readonly object _syncRoot;
  private int _activeStreams;
  private double _loadRatio;
  private double _limit;
  private uint _overloadCount;
  private uint _recoveryCount;
  private uint _recoveryStepCount;
  private bool _isThrottled;
  private Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus _overloadStatus;

  public event Action Throttled;

  public event Action Drained;

  public double Limit
  {
    get => this._limit;
    // Every write is capped at MaxLimit, so the raises in EnterThrottling and HandleOverload
    // cannot push Limit above 10.
    private set => this._limit = Math.Min(value, MaxLimit);
  }

  public Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus OverloadStatus
  {
    get => this._overloadStatus;
    private set => this._overloadStatus = value;
  }

  public void StartStream(int c)
  {
    lock (this._syncRoot)
      this._activeStreams += c;
  }

  public void StopStream(int c)
  {
    double c1;
    lock (this._syncRoot)
    {
      // Raising the count to at least c keeps it from going negative and keeps the ratio at 1 or
      // more. Example: with 6 active, stopping 2 gives 6/2 = 3.0 and leaves 4.
      this._activeStreams = Math.Max(this._activeStreams, c);
      c1 = (double) Math.Max(this._activeStreams, 1) / (double) Math.Max(c, 1);
      this._activeStreams -= c;
      if (this._activeStreams == 0 && this._isThrottled)
      {
        this._isThrottled = false;
        this.Drained?.Invoke();
        // This early return skips the load update, so the stop that empties a throttled limiter
        // leaves the ratio and counters as they were.
        return;
      }
    }
    this.UpdateLoad(c1);
  }

  public void ResetStreams()
  {
    lock (this._syncRoot)
    {
      this._activeStreams = 0;
      this.Limit = 1.0;
      if (!this._isThrottled)
        return;
      this._isThrottled = false;
      this.Drained?.Invoke();
    }
  }

  private void UpdateLoad(double c)
  {
    // A ratio above 1.2 counts as overloaded, and Evaluate checks both this status and the raw
    // ratio.
    this.OverloadStatus = c > OverloadThreshold ? Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus.Overloaded : Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus.Normal;
    this._loadRatio = c;
    this.Evaluate();
  }

  private void Evaluate()
  {
    if (this._isThrottled)
      return;
    // With Limit above 1, a ratio under 1.1 counts toward recovery, and a ratio from 1.1 to 1.2
    // only clears the counters.
    if (this.Limit > 1.0)
    {
      if (this._loadRatio < 1.0 + RecoveryMargin)
        this.Recover();
      else if (this.OverloadStatus == Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus.Overloaded)
        this.HandleOverload();
      else
        this.ResetCounters();
    }
    else if (this.OverloadStatus == Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus.Overloaded)
    {
      ++this._overloadCount;
      if (this._overloadCount < OverloadConfirmations)
        return;
      this.EnterThrottling();
    }
    else
      this.ResetCounters();
  }

  private void EnterThrottling()
  {
    this._overloadCount = 0U;
    this._recoveryCount = 0U;
    // Throttling from the base limit starts at 2 or at the ratio, whichever is higher. For
    // example, a ratio of 3.5 gives 3.5.
    this.Limit = Math.Max(this._loadRatio, 2.0);
    this._isThrottled = true;
    this.Throttled?.Invoke();
  }

  private void Recover()
  {
    this._overloadCount = 0U;
    ++this._recoveryCount;
    ++this._recoveryStepCount;
    if (this._recoveryCount < RecoveryConfirmations)
      return;
    // The step count grows on every call, so confirmations come at calls 3, 6, 9 and 12. The
    // fourth confirmation finds 12 ≥ 10 and drops Limit straight to 1.
    if (this._recoveryStepCount >= MaxRecoverySteps)
    {
      this._recoveryStepCount = 0U;
      this.Limit = 1.0;
    }
    else
    {
      // Takes the larger of the two cuts: from 4 this gives 3.2, and from 2 it gives 1.5.
      this.Limit = Math.Min(this.Limit * LimitDecayFactor, this.Limit - LimitDecrement);
      if (this.Limit <= 1.0)
        this.Limit = 1.0;
    }
    this._recoveryCount = 0U;
  }

  private void HandleOverload()
  {
    this._recoveryCount = 0U;
    this._recoveryStepCount = 0U;
    ++this._overloadCount;
    if (this._overloadCount < OverloadConfirmations)
      return;
    this._isThrottled = true;
    this.Throttled?.Invoke();
    this._overloadCount = 0U;
    // Scales Limit by the square root of the ratio. For example, a limit of 2 with a ratio of 4
    // becomes 4.
    this.Limit *= Math.Pow(this._loadRatio, 0.5);
  }

  private void ResetCounters()
  {
    this._recoveryCount = 0U;
    this._recoveryStepCount = 0U;
    this._overloadCount = 0U;
  }

  public Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus GetConnectionStatus()
  {
    return this.OverloadStatus;
  }

  /// <summary>The limit the queues are held to (1 while the connection keeps up).</summary>
  public double GetQueuesLoadFactor()
  {
    return this.Limit;
  }

  public ConcurrencyLimiter()
  {
    this._syncRoot = new object();
  }
}
