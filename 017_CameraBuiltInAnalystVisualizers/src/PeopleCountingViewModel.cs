/*
 * Bindable state for the people counting panel: four counts, each paired with an alarm flag, plus
 * a flag for whether the panel is shown. Every property reads and writes through BaseViewModel's
 * NotifyPropertyGet and NotifyPropertySet helpers, keyed by the property expression, so there are
 * no backing fields here. PeopleCountingPanelHost.UpdateCounts fills the counts and alarms from
 * each event, and SetPanelEnabled drives IsPeopleCountingPanelEnabled.
 */
using System.Windows;
using System.Windows.Controls;
using Basic.Device.Analysts.PeopleCounting;
using GUISDK.Helpers;

class PeopleCountingViewModel : BaseViewModel
{
    public bool IsPeopleCountingPanelEnabled
    {
        get { return NotifyPropertyGet(() => IsPeopleCountingPanelEnabled); }
        set { NotifyPropertySet(() => IsPeopleCountingPanelEnabled, value); }
    }
    
    /// <summary>
    /// Counts are long, matching the types copied from CameraBuiltInPeopleCountersUpdatedEvent
    /// without conversion.
    /// </summary>
    public long EnteredPeopleCount
    {
        get { return NotifyPropertyGet(() => EnteredPeopleCount); }
        set { NotifyPropertySet(() => EnteredPeopleCount, value); }
    }

    public bool IsEnteredPeopleAlarm
    {
        get { return NotifyPropertyGet(() => IsEnteredPeopleAlarm); }
        set { NotifyPropertySet(() => IsEnteredPeopleAlarm, value); }
    }

    public long ExitedPeopleCount
    {
        get { return NotifyPropertyGet(() => ExitedPeopleCount); }
        set { NotifyPropertySet(() => ExitedPeopleCount, value); }
    }

    public bool IsExitedPeopleAlarm
    {
        get { return NotifyPropertyGet(() => IsExitedPeopleAlarm); }
        set { NotifyPropertySet(() => IsExitedPeopleAlarm, value); }
    }

    public long CapacityCount
    {
        get { return NotifyPropertyGet(() => CapacityCount); }
        set { NotifyPropertySet(() => CapacityCount, value); }
    }

    public bool IsCapacityAlarm
    {
        get { return NotifyPropertyGet(() => IsCapacityAlarm); }
        set { NotifyPropertySet(() => IsCapacityAlarm, value); }
    }

    public long TotalPeopleCount
    {
        get { return NotifyPropertyGet(() => TotalPeopleCount); }
        set { NotifyPropertySet(() => TotalPeopleCount, value); }
    }

    public bool IsTotalPeopleAlarm
    {
        get { return NotifyPropertyGet(() => IsTotalPeopleAlarm); }
        set { NotifyPropertySet(() => IsTotalPeopleAlarm, value); }
    }
}
