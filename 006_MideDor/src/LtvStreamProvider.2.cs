/*
 * Supplies the stream base with its port and media path, both taken from a resolver built from the
 * same connection and sub-stream parameters.
 */
using Gardalor.RealTimeFrameProviding;

internal class LtvStreamProvider : CameraStreamBase4
{
  private readonly StreamEndpointResolver _endpointResolver;

  #region ================================================================================================

  public LtvStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    _endpointResolver = 
      new StreamEndpointResolver(conParams, subParams);
  }

  /// <summary>
  /// This class keeps no copy of the result; each call asks the resolver again.
  /// </summary>
  protected override string GetMediaPath()
  {
    return _endpointResolver.GetMediaPath();
  }

  protected override int GetPort()
  {
    return _endpointResolver.GetPort();
  }    

  #endregion
}
