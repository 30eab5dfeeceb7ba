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
}
