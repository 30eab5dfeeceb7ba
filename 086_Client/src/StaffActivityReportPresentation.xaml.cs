/*
 * Two WPF user controls for a staff activity report. The presentation control turns an export
 * button click into an ExportRequested event carrying a suggested file name and an Excel
 * save-dialog filter, and the event's subscribers do the actual export. The settings control holds
 * start and end times as dependency properties, kept in local time and handed out as UTC.
 */
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;

public partial class StaffActivityReportPresentation : UserControl
{
    public event System.Action<string, string> ExportRequested;

    public StaffActivityReportPresentation()
    {
        InitializeComponent();
        ExportButton.Click += ExportToExcel;
    }
    public UserControl RootView => this;
    
    private void ExportToExcel(object sender, System.Windows.RoutedEventArgs e) => RequestExportDocument("Report", "Excel files (*.xlsx)|*.xlsx");
    
    private void RequestExportDocument(string fileName, string filter)
    {
        var handler = ExportRequested;
        handler?.Invoke(fileName, filter);
    }
}

public partial class StaffActivityReportSettings : UserControl
{
    public StaffActivityReportSettings()
    {
        InitializeComponent();
    }

    public System.DateTime DateTimeLocalStart
    {
        // The getter converts the stored local value to UTC and the setter converts back to local,
        // so callers read and write UTC even though the property name says local.
        get => ((System.DateTime)GetValue(DateTimeLocalStartProperty)).ToUniversalTime();
        set => SetValue(DateTimeLocalStartProperty, value.ToLocalTime());
    }

    public System.DateTime DateTimeLocalEnd
    {
        get => ((System.DateTime)GetValue(DateTimeLocalEndProperty)).ToUniversalTime();
        set => SetValue(DateTimeLocalEndProperty, value.ToLocalTime());
    }

    public enum DateTimePreset : int
    {
        Minute = 0,
        Hour = 1,
        Day = 2,
        Week = 3,
        Month = 4,
    }

    /// <summary>
    /// These are captured once, when the type is first initialized, so every instance defaults to
    /// that same one-hour window rather than the hour before its own creation.
    /// </summary>
    private static readonly System.DateTime _currentTime = System.DateTime.Now;
    private static readonly System.DateTime _currentTimeMinusAnHour = _currentTime.AddHours(-1);

    public static readonly System.Windows.DependencyProperty DateTimeLocalStartProperty = System.Windows.DependencyProperty.Register("DateTimeLocalStart", typeof(System.DateTime), typeof(StaffActivityReportSettings), new System.Windows.PropertyMetadata(_currentTimeMinusAnHour));
    public static readonly System.Windows.DependencyProperty DateTimeLocalEndProperty = System.Windows.DependencyProperty.Register("DateTimeLocalEnd", typeof(System.DateTime), typeof(StaffActivityReportSettings), new System.Windows.PropertyMetadata(_currentTime));
}
