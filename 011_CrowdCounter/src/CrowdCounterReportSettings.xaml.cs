/*
 * Holds the report's time window, shown in local time, and converts it to and from UTC for
 * callers. Both defaults come from one clock reading taken when the type is first used, so every
 * instance starts with the same one-hour window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public partial class ReportSettingsControl : UserControl
{
	private static readonly DateTime DateTimeNow = DateTime.Now;
	/// <summary>
	/// The default start is one hour before that shared reading, so a fresh control spans the last
	/// hour up to when the type was first used.
	/// </summary>
	private static readonly DateTime DtStart = DateTimeNow.AddHours(-1);

	public static readonly DependencyProperty DateTimeLocalStartProperty = DependencyProperty.Register(
		"DateTimeLocalStart", typeof(DateTime), typeof(ReportSettingsControl), new PropertyMetadata(DtStart));

	public static readonly DependencyProperty DateTimeLocalEndProperty = DependencyProperty.Register(
		"DateTimeLocalEnd", typeof(DateTime), typeof(ReportSettingsControl), new PropertyMetadata(DateTimeNow));

	public ReportSettingsControl()
	{
		InitializeComponent();
	}

	public DateTime StartTime
	{
		// The stored local value is returned as UTC, and the setter turns a UTC value back into
		// local time.
		get { return ((DateTime)GetValue(DateTimeLocalStartProperty)).ToUniversalTime(); }
		set { SetValue(DateTimeLocalStartProperty, value.ToLocalTime()); }
	}

	public DateTime EndTime
	{
		get { return ((DateTime)GetValue(DateTimeLocalEndProperty)).ToUniversalTime(); }
		set { SetValue(DateTimeLocalEndProperty, value.ToLocalTime()); }
	}
}
