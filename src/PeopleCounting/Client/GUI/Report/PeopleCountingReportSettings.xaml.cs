/*
 * Holds the inputs of a people-counting report: a start and end time exposed as dependency
 * properties for binding, and a time-mode index copied from the consolidation combo box.
 * ReportRequest bundles such inputs with channel ids and counting variants into an object whose
 * fields cannot be reassigned after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PeopleCounting.Server.Settings;
using Gardalor.Analysis.TrackerNS;

public partial class PeopleCountingSettingsView : UserControl
{
    /// <summary>
    /// Read once when the type is initialized, so every view in the process gets the same default
    /// end and a start one hour before it, however much later the view is created.
    /// </summary>
    private static readonly DateTime _now = DateTime.Now;
    private static readonly DateTime _defaultStart = _now.AddHours(-1);

    public static readonly DependencyProperty DateTimeLocalStartProperty =
        DependencyProperty.Register(
        "DateTimeLocalStart",
        typeof(DateTime),
        typeof(PeopleCountingSettingsView),
        new PropertyMetadata(_defaultStart));

    public static readonly DependencyProperty DateTimeLocalEndProperty =
        DependencyProperty.Register(
        "DateTimeLocalEnd",
        typeof(DateTime),
        typeof(PeopleCountingSettingsView),
        new PropertyMetadata(_now));

    private int _TimeModeIndex;
    public int TimeModeIndex
    {
        get => _TimeModeIndex;
        private set => _TimeModeIndex = value;
    }

    public PeopleCountingSettingsView()
    {
        InitializeComponent();
        // Index 1 is the initial mode until the combo box selection changes it.
        TimeModeIndex = 1;
    }

    private void ChTimeConsolidation_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var cb = (ComboBox)sender;
        // SelectedIndex is -1 when nothing is selected, and that value is stored as is.
        TimeModeIndex = cb.SelectedIndex;
    }

    public DateTime DateTimeLocalStart
    {
        get { return (DateTime)GetValue(DateTimeLocalStartProperty); }
        set { SetValue(DateTimeLocalStartProperty, value); }
    }

    public DateTime DateTimeLocalEnd
    {
        get { return (DateTime)GetValue(DateTimeLocalEndProperty); }
        set { SetValue(DateTimeLocalEndProperty, value); }
    }
}

namespace PeopleCounting.Client.GUI.Report
{
public class ReportRequest
{
    public readonly DateTime Start;
    public readonly DateTime RealEnd;
    public readonly int TimeModeIndex;
    public readonly System.Collections.Generic.List<Guid> ChannelIds;

    public readonly System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> PcVariants;
    public readonly PeopleCountingVariant PcVariantForAllChannels;

    /// <summary>
    /// The list and dictionary are stored by reference, so later changes made by the caller show
    /// through.
    /// </summary>
    public ReportRequest(DateTime start, DateTime realEnd, int timeModeIndex,
        System.Collections.Generic.List<Guid> channels, System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> pcVariants, PeopleCountingVariant pcVariantForAllChannels)
    {
        Start = start;
        RealEnd = realEnd;
        TimeModeIndex = timeModeIndex;
        ChannelIds = channels;
        PcVariants = pcVariants;
        PcVariantForAllChannels = pcVariantForAllChannels;
    }
}
}
