/*
 * Queue levels Medium (1) and High (2), each with a localization key; None (0) has none.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.QueueMonitoring
{
  public enum QueueLevelType
  {
    None = 0,
    [Description("Plugins.Cameras.Analysts.QueueLevelType.Medium")]
    Medium = 1,
    [Description("Plugins.Cameras.Analysts.QueueLevelType.High")]
    High = 2
  }
}
