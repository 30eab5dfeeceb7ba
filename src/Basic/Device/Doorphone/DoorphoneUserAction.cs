/*
 * Codes doorphone user actions as 1001 to 1004: accept, unlock, decline and finish. There is no
 * zero member, so default(DoorphoneUserAction) names none of them.
 */
using Basic.Device.Analytics.Transactions;

using Basic.Device.Ptz;

using Basic.Parsing.ContentLevel;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using Basic.Device.Analytics.Database;

namespace Basic.Device.Doorphone
{
  public enum DoorphoneUserAction
  {
    CallAccepted = 1001,
    DoorUnlocked = 1002,
    CallDeclined = 1003,
    CallFinished = 1004
  }
}
