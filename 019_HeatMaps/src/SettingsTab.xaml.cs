using System;
using System.Windows;
using System.Windows.Controls;
using HeatMaps.GUI.Report;

/// <summary>
/// Interaction logic for SettingsTab.xaml
/// </summary>
public partial class HeatMapsReportSettingsView : UserControl
{
    private readonly HeatMapsReportSettingsViewModel _settingsControl;
    public HeatMapsReportSettingsView(HeatMapsReportSettingsViewModel settingsControl)
    {
        InitializeComponent();

        _settingsControl = settingsControl;
        DataContext = settingsControl;

        // The combo is filled after DataContext is set. The view model raises PropertyChanged for
        // "DaysOfWeekList", not for "DaysOfWeekCombo", so the binding in the XAML does not hear
        // it.
        _settingsControl.DaysOfWeekCombo = SelectableObjectDayOfWeek.DefaultDaysOfWeekCombo;
    }

    /// <summary> Начало периода в UTC (хранится в локальном времени) </summary>
    public DateTime DateTimeLocalStart
    {
        // The property is stored in local time and given out in UTC. Setting a UTC value and
        // reading it back gives the same instant.
        get { return ((DateTime)GetValue(DateTimeLocalStartProperty)).ToUniversalTime(); }
        set { SetValue(DateTimeLocalStartProperty, value.ToLocalTime()); }
    }

    /// <summary> Конец периода в UTC (хранится в локальном времени) </summary>
    public DateTime DateTimeLocalEnd
    {
        get { return ((DateTime)GetValue(DateTimeLocalEndProperty)).ToUniversalTime(); }
        set { SetValue(DateTimeLocalEndProperty, value.ToLocalTime()); }
    }

    /// <summary> Конец периода по умолчанию </summary>
    private static readonly DateTime DefaultEndTime = DateTime.Now;

    /// <summary> Начало периода по умолчанию </summary>
    private static readonly DateTime DefaultStartTime = DefaultEndTime.AddHours(-1);

    public static readonly DependencyProperty DateTimeLocalStartProperty =
        DependencyProperty.Register("DateTimeLocalStart", typeof(DateTime), typeof(HeatMapsReportSettingsView), new PropertyMetadata(DefaultStartTime));

    public static readonly DependencyProperty DateTimeLocalEndProperty =
        DependencyProperty.Register("DateTimeLocalEnd", typeof(DateTime), typeof(HeatMapsReportSettingsView), new PropertyMetadata(DefaultEndTime));
}
