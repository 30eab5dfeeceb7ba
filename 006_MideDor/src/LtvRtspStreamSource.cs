using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Streams over RTSP on fixed port 554. The media path is asked from the camera each time the base
/// requests it, unless the camget probe chose the static path.
/// </summary>
internal class LtvRtspStreamSource : StreamProviderBase
{
  private readonly CameraClient _cameraClient;

  #region ================================================================================================

  public LtvRtspStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    _cameraClient =
      new CameraClient(conParams, subParams);

    //--- т.к. в cgi-API некоторые камеры почему-то возвращают корректные значения не на HEAD-запрос, а только на GET
    Logger2.UseGetInsteadOfHead(true);
  }

  protected override int GetPort()
  {
    return 554;
  }

  protected override string GetMediaPath()
  {
    return _cameraClient.GetMediaPath();
  }

  #endregion
}
