/// <summary>
/// The limiter a peer service's workers share (PeerServerService's: throttled from the start, with no stream active,
/// until the streams it is told of drain).
/// </summary>
internal partial class ConcurrencyLimiter
{
  public ConcurrencyLimiter(bool isThrottled, int activeStreams) : this()
  {
    this._isThrottled = isThrottled;
    this._activeStreams = activeStreams;
  }
}
