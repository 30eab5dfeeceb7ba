using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.Tampering
{
  /// <summary>
  /// Sequential codes 1–8, not bit flags, so each value names exactly one kind of tampering.
  /// </summary>
  public enum TamperingType
  {
    None = 0,
    [Description("Plugins.Cameras.Analysts.TamperingType.Tampering")]
    Tampering = 1,
    [Description("Plugins.Cameras.Analysts.TamperingType.DefocusDetection")]
    DefocusDetection = 2,
    [Description("Plugins.Cameras.Analysts.TamperingType.ShockDetection")]
    ShockDetection = 3,
    [Description("Plugins.Cameras.Analysts.TamperingType.SignalTooBright")]
    SignalTooBright = 4,
    [Description("Plugins.Cameras.Analysts.TamperingType.SignalTooDark")]
    SignalTooDark = 5,
    [Description("Plugins.Cameras.Analysts.TamperingType.SignalLoss")]
    SignalLoss = 6,
    [Description("Plugins.Cameras.Analysts.TamperingType.ColorAbnormal")]
    ColorAbnormal = 7,
    // A moved camera's view; the camera's loss of focus is reported so (006 DefocusDetector).
    [Description("Plugins.Cameras.Analysts.TamperingType.ViewpointChange")]
    ViewpointChange = 8
  }
}
