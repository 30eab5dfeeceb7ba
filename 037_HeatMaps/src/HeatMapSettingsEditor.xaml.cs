/*
 * Settings window for the heat map plugin. The constructor builds a HeatMapSettingsViewModel from
 * the channel id, both settings objects and the settings host, and makes it the DataContext. It
 * then fills the period combo box with every PeopleCountingReportPeriodDuration value except
 * Single, and the decay combo box with every HeatMapDecayTime value. After the window closes,
 * callers read the edited settings back through the two getters, which pass through to the view
 * model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

using GUISDK.Helpers;

using HeatMaps.Client.GUI;

using HeatMaps.Logic;
using HeatMaps.Common;


public partial class HeatMapSettingsWindow : Window
{
	readonly HeatMapSettingsViewModel _heatMapSettingsViewModel;

	public HeatMapSettingsWindow(
		Guid channalID,
		HeatMapChannelSpecificSettings specificSettings,
		HeatMapGeneralSettings generalSettings,
		ISettingsHost settingsHost)
	{
		InitializeComponent();
		_heatMapSettingsViewModel = new HeatMapSettingsViewModel(channalID, specificSettings, generalSettings, settingsHost);
		DataContext = _heatMapSettingsViewModel;

		var periodDurations = Enum.GetValues(typeof(PeopleCountingReportPeriodDuration)).
						 Cast<PeopleCountingReportPeriodDuration>().
						 ToList();

		// Single is left out, so it can never be picked as a period here; for example, an enum of
		// Single, Day and Week offers only Day and Week.
		periodDurations?.Remove(PeopleCountingReportPeriodDuration.Single);

		periodComboBox.ItemsSource = periodDurations;

		var heatDecayTime = Enum.GetValues(typeof(HeatMapDecayTime)).
						 Cast<HeatMapDecayTime>().
						 ToList();

		decayTimeComboBox.ItemsSource = heatDecayTime;
	}

	/// <summary>
	/// Both getters hand back whatever the view model holds now, so they reflect edits made while
	/// the window was open.
	/// </summary>
	public HeatMapGeneralSettings GetGeneralSettings()
	{
		return _heatMapSettingsViewModel.GetGeneralSettings();
	}

	public HeatMapChannelSpecificSettings GetChannelSettings()
	{
		return _heatMapSettingsViewModel.GetChannelSettings();
	}
}
