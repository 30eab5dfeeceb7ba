/*
 * Bindable view model for the people-counting display. It holds the in and out counts as text, the
 * counting variant and a warning, and each value is stored and change-notified through
 * BaseViewModel's NotifyPropertyGet and NotifyPropertySet.
 */
using Gardalor.Analysis.TrackerNS;
using GUISDK.Helpers;

public class PeopleCountingViewModel : BaseViewModel
{
    public string InPeopleCount
    {
        get { return NotifyPropertyGet(() => InPeopleCount); }
        set { NotifyPropertySet(() => InPeopleCount, value); }
    }

    public string OutPeopleCount
    {
        get { return NotifyPropertyGet(() => OutPeopleCount); }
        set { NotifyPropertySet(() => OutPeopleCount, value); }
    }

    public PeopleCountingVariant PeopleCountingVariant
    {
        get { return NotifyPropertyGet(() => PeopleCountingVariant); }
        set { NotifyPropertySet(() => PeopleCountingVariant, value); }
    }

    public string WarningText
    {
        get { return NotifyPropertyGet(() => WarningText); }
        set { NotifyPropertySet(() => WarningText, value); }
    }

    public PeopleCountingViewModel()
    {
        // Both counts show "-" until real values are set, while the variant and warning keep their
        // defaults.
        InPeopleCount = "-";
        OutPeopleCount = "-";
    }
}
