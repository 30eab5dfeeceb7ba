using Gardalor;

/// <summary>
/// One shared instance controls streams by integer id.
/// </summary>
[ServiceRegMode(ServiceRegModeAttribute.Mode.Singleton)]
public interface IMediaStreamController : IService, DataQueryCallback
{
  void StartStream(int streamId);

  void StopStream(int streamId);

  void ResetStreams();

  /// <summary>The connection's client fell behind: frames wait until it reports what it took.</summary>
  event System.Action Throttled;

  /// <summary>The client took what was sent.</summary>
  event System.Action Drained;
}
