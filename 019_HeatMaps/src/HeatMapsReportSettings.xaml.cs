/*
 * Code-behind for a report settings view that uses its view model as DataContext and exposes a
 * start/end time pair as dependency properties, stored in local time and read back in UTC.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HeatMaps.GUI.Report;

/// <summary>
/// Логика взаимодействия для HeatMapsReportSettings.xaml
/// </summary>
public partial class ReportSettingsView : UserControl
{
    private readonly HeatMapsReportSettingsViewModel _vm;
    public ReportSettingsView(HeatMapsReportSettingsViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        DataContext = vm;
        _vm.DaysOfWeekCombo = SelectableObjectDayOfWeek.DefaultDaysOfWeekCombo;
    }

    /// <summary>
    /// Evaluated once at type initialization; the textual order matters because DefaultEndTime and
    /// both registrations read the fields declared above them.
    /// </summary>
    private static readonly DateTime DefaultStartTime = DateTime.Now;
    private static readonly DateTime DefaultEndTime = DefaultStartTime.AddHours(-1);

    /// <summary>
    /// The start property defaults to DefaultEndTime and the end property to DefaultStartTime,
    /// giving the hour that ends at type initialization.
    /// </summary>
    public static readonly DependencyProperty DateTimeLocalStartProperty =
        DependencyProperty.Register("DateTimeLocalStart", typeof(DateTime), typeof(ReportSettingsView),
            new PropertyMetadata(DefaultEndTime));

    public static readonly DependencyProperty DateTimeLocalEndProperty =
        DependencyProperty.Register("DateTimeLocalEnd", typeof(DateTime), typeof(ReportSettingsView),
            new PropertyMetadata(DefaultStartTime));

    /// <summary>
    /// WPF bindings call GetValue and SetValue directly, so XAML sees the local value while code
    /// using these wrappers gets UTC.
    /// </summary>
    public DateTime DateTimeLocalStart
    {
        get
        {
            return
                ((DateTime) GetValue(DateTimeLocalStartProperty)).ToUniversalTime();
        }
        set { SetValue(DateTimeLocalStartProperty, value.ToLocalTime()); }
    }

    public DateTime DateTimeLocalEnd
    {
        get
        {
            return ((DateTime)GetValue(DateTimeLocalEndProperty)).ToUniversalTime();
        }
        set { SetValue(DateTimeLocalEndProperty, value.ToLocalTime()); }
    }
}
