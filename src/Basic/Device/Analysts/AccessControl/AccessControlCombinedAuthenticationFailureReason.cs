/*
 * Lists the reasons a combined authentication can fail, and each reason carries a localization key
 * in its Description.
 */
using Basic.Device.Analysts.Core;

using Basic.Device.Ptz;

using Basic.Parsing.ContentLevel;

using Basic.Device;

using Basic.Parsing.TransportLevel;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.AccessControl
{
  public enum AccessControlCombinedAuthenticationFailureReason
  {
    /// <summary>
    /// Has no Description attribute, unlike FaceTimedOut.
    /// </summary>
    None = 0,
    [Description("Plugins.Cameras.Analysts.Events.AccessControlFaceTimedOut")]
    FaceTimedOut = 1
  }
}
