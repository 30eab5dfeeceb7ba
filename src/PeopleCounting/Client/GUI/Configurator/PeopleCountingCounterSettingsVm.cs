/*
 * Chooses which of two counter-reset settings, general or per-channel, the view edits: both are
 * created up front and SelectedCounterSettings points at one of them according to
 * UseChannelSettings. Setting UseChannelSettings alone does not change the selection;
 * ChangeResetPeriodSourceCommand has to run to re-apply it.
 */
using System;
using System.Windows.Input;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;

namespace PeopleCounting.Client.GUI.Configurator
{
    internal class PeopleCountingCounterSettingsVm : BaseViewModel
    {
        /// <summary>
        /// Reachable only through SelectedCounterSettings, unlike the general settings.
        /// </summary>
        private readonly CounterSettingsVm _channelCounterSettings;

        public PeopleCountingCounterSettingsVm(DateTime initialGeneralResetTime,
            CntResetPeriodType initialGeneralCntResetPeriodType,
            DateTime initialChannelResetTime,
            CntResetPeriodType initialChannelCntResetPeriodType, bool useChannelSettings)
        {
            GeneralCounterSettings = new CounterSettingsVm(initialGeneralResetTime,
                initialGeneralCntResetPeriodType);
            _channelCounterSettings = new CounterSettingsVm(initialChannelResetTime,
                initialChannelCntResetPeriodType);
            // Assigned before ChangeCounterSettings so that the initial selection matches the
            // flag.
            UseChannelSettings = useChannelSettings;

            ChangeResetPeriodSourceCommand = new RelayCommand(ChangeCounterSettings);

            ChangeCounterSettings();
        }

        public CounterSettingsVm GeneralCounterSettings { get; }

        public CounterSettingsVm SelectedCounterSettings
        {
            get => NotifyPropertyGet(() => SelectedCounterSettings);
            set => NotifyPropertySet(() => SelectedCounterSettings, value);
        }

        public bool UseChannelSettings
        {
            get => NotifyPropertyGet(() => UseChannelSettings);
            set => NotifyPropertySet(() => UseChannelSettings, value);
        }

        public ICommand ChangeResetPeriodSourceCommand { get; }

        private void ChangeCounterSettings(object o = null)
        {
            SelectedCounterSettings = UseChannelSettings ? _channelCounterSettings : GeneralCounterSettings;
        }
    }
}
