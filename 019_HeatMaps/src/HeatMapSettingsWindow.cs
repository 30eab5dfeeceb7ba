/*
 * WPF window for editing heat-map settings, bound to a view model built from a channel id and the
 * channel and general settings. The period combo box lists every report period value except
 * NotDefined. The getters hand back whatever the view model holds, including edits made through
 * the bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using HeatMaps.GUI;
using HeatMaps.Logic;
using Localization;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;

/// <summary>
/// Interaction logic for HeatMapSettingsEditor.xaml
/// </summary>
public partial class HeatMapSettingsWindow : Window
{

    private HeatMapSettingsViewModel _context;

    public HeatMapSettingsWindow(Guid ChannelDescription, HeatMapChannelSpecificSettings channelSettings, HeatMapGeneralSettings generalSettings)
    {
        InitializeComponent();
        _context = new HeatMapSettingsViewModel(ChannelDescription, channelSettings, generalSettings);
        // The view model must be the DataContext before the XAML bindings can resolve against it.
        DataContext = _context;

        // Enum.GetValues returns the values sorted by their underlying numbers, so the combo box
        // keeps that order.
        var list = Enum.GetValues(typeof(PeopleCountingReportPeriodDuration))
            .Cast<PeopleCountingReportPeriodDuration>()
            .ToList();
        // Only NotDefined is removed; every other period stays selectable.
        list.Remove(PeopleCountingReportPeriodDuration.NotDefined);
        PeriodComboBox.ItemsSource = list;
    }

    // 037's HeatMapAnalystClient opens the window with the client's settings host too; this generation reads nothing from it.
    public HeatMapSettingsWindow(Guid channelId, HeatMapChannelSpecificSettings channelSettings, HeatMapGeneralSettings generalSettings, Gardalor.Analysis.ISettingsHost settingsHost)
        : this(channelId, channelSettings, generalSettings)
    {
    }

    public HeatMapGeneralSettings GetGeneralSettings()
    {
        return _context.GetGeneralSettings();
    }

    public HeatMapChannelSpecificSettings GetChannelSettings()
    {
        return _context.GetChannelSettings();
    }
}
