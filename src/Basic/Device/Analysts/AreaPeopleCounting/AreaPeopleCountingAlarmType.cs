/*
 * Codes area people-counting alarms as 1 to 3: too many people, too few, or too long a stay. Each
 * carries a localization key in its Description, and None (0) has none.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.AreaPeopleCounting
{
  public enum AreaPeopleCountingAlarmType
  {
    None = 0,
    [Description("Plugins.Cameras.Analysts.AreaPeopleCountingAlarmType.PeopleCountExceeded")]
    PeopleCountExceeded = 1,
    [Description("Plugins.Cameras.Analysts.AreaPeopleCountingAlarmType.PeopleCountInsufficient")]
    PeopleCountInsufficient = 2,
    [Description("Plugins.Cameras.Analysts.AreaPeopleCountingAlarmType.PeopleStayTimeExceeded")]
    PeopleStayTimeExceeded = 3
  }
}
