using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.AudioDetection
{
  /// <summary>
  /// Sequential codes 1–6, not bit flags. Unlike the other members, None (0) has no Description.
  /// </summary>
  public enum AudioDetectionType
  {
    None = 0,
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.LoudSound")]
    LoudSound = 1,
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.Scream")]
    Scream = 2,
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.Gunshot")]
    Gunshot = 3,
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.Explosion")]
    Explosion = 4,
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.GlassBreak")]
    GlassBreak = 5,
    // The camera's general audio flag (006 AudioDetector).
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.ToneDetection")]
    ToneDetection = 6,
    // A crash sound (006 AudioDetectionEventSimulator).
    [Description("Plugins.Cameras.Analysts.AudioDetectionType.Crash")]
    Crash = 7
  }
}
