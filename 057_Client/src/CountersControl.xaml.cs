using System.Windows.Controls;

/// <summary>
/// The live counters of the 3D people counting visualiser: in, out and the warning, bound to its PeopleCountingMetricVm.
/// </summary>
public partial class CountersControl : UserControl
{
    public CountersControl()
    {
        InitializeComponent();
    }
}
