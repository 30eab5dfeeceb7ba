/*
 * Code-behind for a WPF settings view that exposes a start and an end time as dependency
 * properties. A change to either one runs a static callback, which recomputes NeedToSpecify from
 * the new value and the other current bound. The constructor builds the view, sets the supplied
 * view model as its data context and gives that view model the default day-of-week selection.
 */
using System;
using System.Windows;

using HeatMaps.Common;
using HeatMaps.GUI.Report;

public partial class HeatMapsReportSettings
{
    /// <summary>
    /// Evaluated once when the type is first initialized, so every instance gets this same default
    /// end, with the default start one hour earlier.
    /// </summary>
    private static readonly DateTime endPeriod = DateTime.Now;
    private static readonly DateTime startPeriod = endPeriod.AddHours(-1);

    public static readonly DependencyProperty StartUtcProperty =
        DependencyProperty.Register(
            nameof(StartUtc),
            typeof(DateTime),
            typeof(HeatMapsReportSettings),
            new PropertyMetadata(startPeriod, OnStartPeriodValueChanged));

    public static readonly DependencyProperty EndUtcProperty =
        DependencyProperty.Register(
            nameof(EndUtc),
            typeof(DateTime),
            typeof(HeatMapsReportSettings),
            new PropertyMetadata(endPeriod, OnEndPeriodValueChanged));

    private static readonly DependencyProperty NeedToSpecifyProperty =
        DependencyProperty.Register(
            nameof(NeedToSpecify),
            typeof(bool),
            typeof(HeatMapsReportSettings),
            new PropertyMetadata(false));

    public HeatMapsReportSettings(HeatMapsReportSettingsViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
        viewModel.DaysOfWeekCombo = SelectableObjectDayOfWeek.DefaultDaysOfWeekCombo;
    }

    public DateTime StartUtc
    {
        get => (DateTime)this.GetValue(StartUtcProperty);
        set => this.SetValue(StartUtcProperty, value);
    }

    public DateTime EndUtc
    {
        get => (DateTime)this.GetValue(EndUtcProperty);
        set => this.SetValue(EndUtcProperty, value);
    }

    public bool NeedToSpecify
    {
        get => (bool)this.GetValue(NeedToSpecifyProperty);
        set => this.SetValue(NeedToSpecifyProperty, value);
    }

    private static void OnStartPeriodValueChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs o)
    {
        // The callback is static, so the cast recovers the instance; sender?. skips the recompute
        // when d is not this control.
        var sender = d as HeatMapsReportSettings;
        // In a change callback the new value is already in effect, but it is taken from the event
        // args and paired with the current EndUtc.
        var newValue = (DateTime)o.NewValue;
        sender?.CalculateNeedToSpecifyValue(newValue, sender.EndUtc);
    }

    private static void OnEndPeriodValueChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs o)
    {
        var sender = d as HeatMapsReportSettings;
        var newValue = (DateTime)o.NewValue;
        // Mirrors the start callback: the current StartUtc is paired with the incoming end.
        sender?.CalculateNeedToSpecifyValue(sender.StartUtc, newValue);
    }

    private void CalculateNeedToSpecifyValue(DateTime start, DateTime end)
    {
        var dif = end - start;
        // True only when end is more than one day after start: from 10:00 Monday to 10:00 Tuesday
        // gives exactly one day and false, to 10:01 Tuesday gives true, and an end before the
        // start gives a negative span and false.
        this.NeedToSpecify = dif > new TimeSpan() && dif > TimeSpan.FromDays(1);
    }
}
