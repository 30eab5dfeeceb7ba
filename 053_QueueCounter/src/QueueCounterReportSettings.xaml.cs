/*
 * Lets the user pick a report time window through two DateTime dependency properties that hold
 * local time. The LocalStart and LocalEnd wrappers convert values to universal time on read and to
 * local time on write. Both properties default to a one-hour window ending when the type was first
 * initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public partial class QueueCounterReportSettings : System.Windows.Controls.UserControl {
    public QueueCounterReportSettings() {
        InitializeComponent();
    }
    /// <summary>
    /// The getter returns UTC even though the name says local, so callers receive universal time.
    /// </summary>
    public System.DateTime LocalStart {
        get {
            return ((System.DateTime)this.GetValue(DateTimeLocalStartProperty)).ToUniversalTime();
        }
        set {
            this.SetValue(DateTimeLocalStartProperty, (object)value.ToLocalTime());
        }
    }
    public System.DateTime LocalEnd {
        get {
            return ((System.DateTime)this.GetValue(DateTimeLocalEndProperty)).ToUniversalTime();
        }
        set {
            this.SetValue(DateTimeLocalEndProperty, (object)value.ToLocalTime());
        }
    }

    /// <summary>
    /// Static initializers run in textual order, so DefaultEnd must come before DefaultStart and
    /// both before the registrations that read them. For example, first use at 14:00 gives a
    /// default window from 13:00 to 14:00.
    /// </summary>
    private static readonly System.DateTime DefaultEnd = System.DateTime.Now;
    private static readonly System.DateTime DefaultStart = DefaultEnd.AddHours(-1d);
    public static readonly System.Windows.DependencyProperty DateTimeLocalStartProperty = System.Windows.DependencyProperty.Register("DateTimeLocalStart", typeof(System.DateTime), typeof(QueueCounterReportSettings), new System.Windows.PropertyMetadata((object)DefaultStart));
    public static readonly System.Windows.DependencyProperty DateTimeLocalEndProperty = System.Windows.DependencyProperty.Register("DateTimeLocalEnd", typeof(System.DateTime), typeof(QueueCounterReportSettings), new System.Windows.PropertyMetadata((object)DefaultEnd));
}
