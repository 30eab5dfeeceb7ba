/*
 * Code-behind for the report settings view, which exposes the report's start and end times as
 * dependency properties. The defaults come from static fields that are set once, when the type is
 * first initialized, so every instance starts with the same one-hour window ending at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for CrowdCounterReportSettings.xaml
/// </summary>
public partial class ReportSettingsControl : UserControl
{
    private static readonly DateTime DefaultInitialDateTimeEnd = DateTime.Now;

    private static readonly DateTime DefaultInitialDateTimeStart =
        DefaultInitialDateTimeEnd.AddHours(-1);

    /// <summary>
    /// The getter returns the stored value converted to UTC, while the setter stores the given
    /// value converted to local time.
    /// </summary>
    public DateTime DateTimeLocalStart
    {
        get { return ((DateTime)GetValue(DateTimeLocalStartProperty)).ToUniversalTime(); }
        set { SetValue(DateTimeLocalStartProperty, value.ToLocalTime()); }
    }

    public DateTime DateTimeLocalEnd
    {
        get { return ((DateTime)GetValue(DateTimeLocalEndProperty)).ToUniversalTime(); }
        set { SetValue(DateTimeLocalEndProperty, value.ToLocalTime()); }
    }

    public static readonly DependencyProperty DateTimeLocalStartProperty = DependencyProperty.Register
    (
        "DateTimeLocalStart",
        typeof (DateTime),
        typeof (ReportSettingsControl),
        new PropertyMetadata(DefaultInitialDateTimeStart)
    );

    public static readonly DependencyProperty DateTimeLocalEndProperty = DependencyProperty.Register
    (
        "DateTimeLocalEnd",
        typeof (DateTime),
        typeof (ReportSettingsControl),
        new PropertyMetadata(DefaultInitialDateTimeEnd)
    );

    public ReportSettingsControl()
    {
        InitializeComponent();
    }
}
