using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The BSI-S530's outputs controller, as the Bersan plug-in hands it to the camera service; no file tells the
/// request that sets the camera's outputs, so it keeps the base's behaviour.
/// </summary>
internal class CameraOutputSender : DigitalOutputsControllerBase {
  public CameraOutputSender(ConnectionParameters conParams)
    : base(conParams) {
  }
}
