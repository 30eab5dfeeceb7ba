/*
 * Holds the chart's time-axis settings (lowest and highest time, step length and step unit) on a
 * partial user control, and raises PropertyChanged with the property's name from every setter so
 * that bound chart axes pick up new values. PresentationControl hands out the control itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using QueueCounter.Client.GUI.Report;

  public partial class QueueCounterReportPresentationControl : INotifyPropertyChanged
  {

    public QueueCounterReportPresentationControl()
    {
      InitializeComponent();
    }

    DateTime? _maxTime;
    DateTime? _minTime;
    double? _timeInterval;
    DateTimeIntervalType _timeIntervalType;

    public DateTime? MinTime
    {
      get => _minTime;
      set
      {
        _minTime = value;
        OnPropertyChanged(@"MinTime");
      }
    }

    public DateTime? MaxTime
    {
      get => _maxTime;
      set
      {
        _maxTime = value;
        OnPropertyChanged(@"MaxTime");
      }
    }

    public DateTimeIntervalType TimeIntervalType
    {
      get => _timeIntervalType;
      set
      {
        _timeIntervalType = value;
        OnPropertyChanged(@"TimeIntervalType");
      }
    }

    public double? TimeInterval
    {
      get => _timeInterval;
      set
      {
        _timeInterval = value;
        OnPropertyChanged(@"TimeInterval");
      }
    }

    public UserControl PresentationControl => this;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Each setter calls this after storing its field, so listeners read the new value. It fires
    /// even when the value did not change, and it does nothing when no handler is attached.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
