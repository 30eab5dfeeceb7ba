namespace MideDor.DevCon.Milesight.Models.MilesightCam.Analysts.PeopleCounting
{
    /// <summary>
    /// The alarms of the Milesight camera's people counter, as its status line `current_counter_alarm` gives them (a
    /// mask read by 006 PeopleCountingAnalyst.cs). Nothing gives the bits: one each, in the order the analyst tests them.
    /// </summary>
    [System.Flags]
    public enum MilesightCamPeopleCountingAlarmTypes
    {
        None = 0,
        EnteredPeopleAlarm = 1,
        ExitedPeopleAlarm = 2,
        CapacityAlarm = 4,
        TotalPeopleCountAlarm = 8
    }
}
