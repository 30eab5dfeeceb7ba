/*
 * Codes people-counting alarms as 1 to 8, covering entries, exits, capacity, totals, blockage and
 * people in gaps or areas. Each member carries a localization key in its Description, but None (0)
 * has no key.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.PeopleCounting
{
  public enum PeopleCountingAlarmType
  {
    None = 0,
    /// <summary>
    /// Several member names drop the word Count that their Description keys keep, for example
    /// EnteredPeopleExceeded against EnteredPeopleCountExceeded.
    /// </summary>
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.EnteredPeopleCountExceeded")]
    EnteredPeopleExceeded = 1,
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.ExitedPeopleCountExceeded")]
    ExitedPeopleExceeded = 2,
    /// <summary>
    /// PeopleCapacityExceeded maps to the key CapacityExceeded, which has no People prefix.
    /// </summary>
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.CapacityExceeded")]
    PeopleCapacityExceeded = 3,
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.TotalPeopleCountExceeded")]
    TotalPeopleExceeded = 4,
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.PassagewayBlockage")]
    PassagewayBlockage = 5,
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.PersonInGap")]
    PersonInGap = 6,
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.PersonsInExitAreaExceeded")]
    PersonsInExitAreaExceeded = 7,
    [Description("Plugins.Cameras.Analysts.PeopleCountingAlarmType.PersonsInAreaExceeded")]
    PersonsInAreaExceeded = 8
  }
}
