/// <summary>
/// The limiter a peer service's workers share (PeerServerService's: throttled from the start, with no stream active,
/// until the streams it is told of drain). Internal: the service registry builds a class through its longest public constructor.
/// </summary>
internal partial class ConcurrencyLimiter
{
  internal ConcurrencyLimiter(bool isThrottled, int activeStreams) : this()
  {
    this._isThrottled = isThrottled;
    this._activeStreams = activeStreams;
  }
}
