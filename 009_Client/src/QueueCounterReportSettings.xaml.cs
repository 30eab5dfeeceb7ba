/*
 * Keeps a report's start time, end time and aggregate flag as dependency properties of a partial
 * settings control. The times are stored in local form, while the CLR accessors hand them out in
 * UTC.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using GUISDK;
using MacroscopSDK;
using QueueCounter.Common;

  public partial class QueueCounterReportSettingsControl
  {
    /// <summary>
    /// Evaluated once when the type initializes, so every instance defaults to the same one-hour
    /// window ending at that moment, not at the moment the control is created.
    /// </summary>
    static readonly DateTime EndDateValue = DateTime.Now;
    static readonly DateTime StartDateValue = EndDateValue.AddHours(-1);

    #region Public constats

    public static readonly DependencyProperty DateTimeLocalStartProperty = DependencyProperty.Register(
      nameof(DateTimeLocalStart), typeof(DateTime),
      typeof(QueueCounterReportSettingsControl), new PropertyMetadata(StartDateValue));

    public static readonly DependencyProperty DateTimeLocalEndProperty = DependencyProperty.Register(
      nameof(DateTimeLocalEnd), typeof(DateTime),
      typeof(QueueCounterReportSettingsControl), new PropertyMetadata(EndDateValue));

    /// <summary>
    /// Registered without metadata, so its default is false.
    /// </summary>
    public static readonly DependencyProperty AggregateReportProperty = DependencyProperty.Register(
      nameof(AggregateReport), typeof(bool),
      typeof(QueueCounterReportSettingsControl));

    #endregion

    public QueueCounterReportSettingsControl()
    {
      InitializeComponent();
    }

    public DateTime DateTimeLocalStart
    {
      // The getter converts the stored local value to UTC and the setter converts incoming values
      // to local, so a UTC value set here reads back unchanged. Bindings that set the property
      // directly skip both conversions.
      get => ((DateTime) GetValue(DateTimeLocalStartProperty)).ToUniversalTime();
      set => SetValue(DateTimeLocalStartProperty, value.ToLocalTime());
    }

    public DateTime DateTimeLocalEnd
    {
      get => ((DateTime) GetValue(DateTimeLocalEndProperty)).ToUniversalTime();
      set => SetValue(DateTimeLocalEndProperty, value.ToLocalTime());
    }

    public bool AggregateReport
    {
      get => (bool) GetValue(AggregateReportProperty);
      set => SetValue(AggregateReportProperty, value);
    }
  }
