/*
 * Codes access-control events as 1 to 6, in passed and failed pairs for face, card and combined
 * authentication. Every member except None carries its localization key as a Description
 * attribute.
 */
using Basic.Device.Analytics.Transactions;

using Basic.Device.Analysts.Core;

using Basic.Device.Load;

using Basic.Device;

using Basic.Parsing.ContentLevel;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;


using System.ComponentModel;

namespace Basic.Device.Analysts.AccessControl
{
  public enum AccessControlEventType
  {
    /// <summary>
    /// Has no Description, so a lookup of its attribute finds nothing.
    /// </summary>
    None = 0,
    /// <summary>
    /// Odd values mean passed and even values mean failed: face 1 and 2, card 3 and 4, combined 5
    /// and 6.
    /// </summary>
    [Description("Plugins.Cameras.Analysts.AccessControlEventType.FaceAuthenticationPassed")]
    FaceAuthenticationPassed = 1,
    [Description("Plugins.Cameras.Analysts.AccessControlEventType.FaceAuthenticationFailed")]
    FaceAuthenticationFailed = 2,
    [Description("Plugins.Cameras.Analysts.AccessControlEventType.CardAuthenticationPassed")]
    CardAuthenticationPassed = 3,
    [Description("Plugins.Cameras.Analysts.AccessControlEventType.CardAuthenticationFailed")]
    CardAuthenticationFailed = 4,
    [Description("Plugins.Cameras.Analysts.AccessControlEventType.CombinedAuthenticationPassed")]
    CombinedAuthenticationPassed = 5,
    [Description("Plugins.Cameras.Analysts.AccessControlEventType.CombinedAuthenticationFailed")]
    CombinedAuthenticationFailed = 6
  }
}
