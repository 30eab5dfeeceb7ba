/*
 * Code-behind for the report's presentation view, which returns itself as its host control.
 */
using System.Windows.Controls;

/// <summary>
/// Interaction logic for CrowdCounterReportPresentation.xaml
/// </summary>
public partial class ReportPresentationControl : UserControl
{
    public UserControl HostControl
    {
        get { return this; }
    }
    public ReportPresentationControl()
    {
        InitializeComponent();
    }
}
