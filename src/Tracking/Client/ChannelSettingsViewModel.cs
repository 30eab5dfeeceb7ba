/*
 * Holds one channel's tracking settings for editing in the UI and turns them back into a
 * TrackingChannelSettings through ToChannelSettings. The constructor wraps each stored alert in an
 * AlertZoneViewModel and subscribes OnAlertProperyChanged, so any change to an alert runs
 * ValidateAlerts again. The add and delete commands keep those subscriptions, the selection and
 * the validation state in step. The UseAdvancedTracking flag is held here and pushed down to every
 * alert whenever it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using CommonTools.Algorithms.Tracking;

using GUISDK;
using GUISDK.Helpers;

using Tracking.Common;

using Gardalor;
using Gardalor.GUI;
using Localization;
using GUISDK.Controls;
using Strings = Localization.Strings;

namespace Tracking.Client
{
    class ChannelSettingsViewModel : BaseViewModel
    {
        public ChannelSettingsViewModel(Guid channelId, TrackingChannelSettings channelSettings)
        {
            _channelId = channelId;
            // A missing zone becomes an empty ZoneBase, so DetectionZone is not null after
            // construction.
            DetectionZone = channelSettings.Zone == null ? new ZoneBase() : new ZoneBase(channelSettings.Zone.Map);

            var alertZoneViewModels = new List<AlertZoneViewModel>();
            foreach (var alert in channelSettings.Alerts)
            {
                // Each alert starts with the stored advanced-tracking flag, and the subscription
                // makes every later property change revalidate the list.
                var az = new AlertZoneViewModel(alert, channelSettings.UseAdvancedTracking);
                az.PropertyChanged += OnAlertProperyChanged;
                alertZoneViewModels.Add(az);
            }

            _alerts = new System.Collections.ObjectModel.ObservableCollection<AlertZoneViewModel>(alertZoneViewModels);
            // With no stored alerts, this marks Alerts invalid and attaches the hint before the
            // view is shown.
            ValidateAlerts();

            MinObjectSize = channelSettings.MinObjectSize;
            MaxObjectSize = channelSettings.MaxObjectSize;
            // This must come after _alerts is assigned, because the setter loops over Alerts and
            // would fail on a null collection.
            UseAdvancedTracking = channelSettings.UseAdvancedTracking;

            _command_addNewAlert = new RelayCommand(AddNewAlert);
            _command_deleteAlert = new RelayCommand(DeleteAlert);
            _command_saveSettings = new RelayCommand(SaveSettings);

            // Null when there are no alerts, which the delete command treats as nothing to do.
            SelectedAlert = Alerts.FirstOrDefault();
        }

        public ICommand AddNewAlertCommand { get { return _command_addNewAlert; } }
        public ICommand DeleteAlertCommand { get { return _command_deleteAlert; } }
        public ICommand SaveSettingsCommand { get { return _command_saveSettings; } }

        public Guid ChannelId { get { return _channelId; } }

        public ZoneBase DetectionZone { get; set; }

        public bool UseAdvancedTracking
        {
            get { return NotifyPropertyGet(() => UseAdvancedTracking); }
            set
            {
                // The value is stored first, so every alert receives the new flag.
                NotifyPropertySet(() => UseAdvancedTracking, value);
                foreach (var alert in Alerts)
                    alert.UseAdvancedTracking = UseAdvancedTracking;
            }
        }

        public Rect MinObjectSize
        {
            get { return NotifyPropertyGet(() => MinObjectSize); }
            set { NotifyPropertySet(() => MinObjectSize, value); }
        }

        public Rect MaxObjectSize
        {
            get { return NotifyPropertyGet(() => MaxObjectSize); }
            set { NotifyPropertySet(() => MaxObjectSize, value); }
        }

        public bool IsErrorOccurred
        {
            get { return NotifyPropertyGet(() => IsErrorOccurred); }
            set { NotifyPropertySet(() => IsErrorOccurred, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<AlertZoneViewModel> Alerts { get { return _alerts; } }

        /// <summary>
        /// Выбранная в UI тревога
        /// </summary>
        public AlertZoneViewModel SelectedAlert
        {
            get { return NotifyPropertyGet(() => SelectedAlert); }
            set { NotifyPropertySet(() => SelectedAlert, value); }
        }

        /// <summary>
        /// Builds a new alert list in the current display order; DetectionZone is passed in as the
        /// object this view model holds.
        /// </summary>
        public TrackingChannelSettings ToChannelSettings()
        {
            var alerts = Alerts.Select(vm => vm.ToAlertZone()).ToList();
            return new TrackingChannelSettings(alerts, MinObjectSize, MaxObjectSize, DetectionZone, UseAdvancedTracking);
        }

        private void OnAlertProperyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ValidateAlerts();
        }

        private void ValidateAlerts()
        {
            // Any() makes an empty list invalid, so at least one alert is required. For example,
            // with three alerts where one reports invalid properties, Alerts is marked invalid.
            bool allAlertsValid = Alerts.Any() && Alerts.All(a => a.AreAllPropertiesValid);
            if (allAlertsValid)
                MarkPropertyValid(() => Alerts);
            else
                MarkPropertyInvalid(() => Alerts, Strings.Plugins.HardHatDetection.AlertsCountHint);
        }

        #region Add alert command
        private void AddNewAlert(object param)
        {
            // Null or any other parameter type is ignored, so the command does nothing.
            if (!(param is AlertZoneType))
                return;

            var alertParam = (AlertZoneType)param;

            var newZone = new TrackingAlertZone(alertParam);

            // Конструирем уникальное имя для тревоги
            string name = UniqueNameGenerator.GenerateUniqueName(
                newZone.Name,
                Alerts.Select(al => al.Name),
                " {0}");

            // Дальше зона будет сконструирована из сущестующей. 
            // Чтобы поля(Name) быть неизменяемыми, используем копии, но с необходимыми параметрами.
            newZone = new TrackingAlertZone(newZone.ZoneId, name, newZone.Type, newZone.Points, newZone.Direction, newZone.Time, newZone.DetectionClasses, newZone.DetectionSubClasses);
            // The new view model gets the current channel flag, not the flag the zone was stored
            // with.
            var newZoneVm = new AlertZoneViewModel(newZone, UseAdvancedTracking);

            newZoneVm.PropertyChanged += OnAlertProperyChanged;

            Alerts.Add(newZoneVm);
            // New alerts are appended, so the last item is the one just added.
            SelectedAlert = Alerts.LastOrDefault();
            ValidateAlerts();
        }
        #endregion

        #region Delete alert command
        private void DeleteAlert(object param)
        {
            if (SelectedAlert == null || !Alerts.Any())
                return;

            // The index is taken before removal so the selection can move to a neighbour. With
            // three alerts, deleting index 1 selects the former third item. Deleting index 2
            // selects the new last item, at index 1. Deleting the only alert leaves the selection
            // null.
            int selectedIndex = Alerts.IndexOf(SelectedAlert);
            // Unsubscribes so the removed alert can no longer trigger validation.
            SelectedAlert.PropertyChanged -= OnAlertProperyChanged;
            Alerts.Remove(SelectedAlert);

            if (selectedIndex < Alerts.Count)
                SelectedAlert = Alerts.ElementAtOrDefault(selectedIndex);
            else
                SelectedAlert = Alerts.LastOrDefault();

            ValidateAlerts();
        }
        #endregion

        #region Save settings command
        /// <summary>
        /// Only commits each alert's pending selections. The settings object itself still has to be
        /// taken from ToChannelSettings.
        /// </summary>
        private void SaveSettings(object param)
        {
            foreach (var alert in Alerts)
            {
                alert.CommitSelections();
            }
        }
        #endregion

        private readonly Guid _channelId;
        private readonly System.Collections.ObjectModel.ObservableCollection<AlertZoneViewModel> _alerts;

        private readonly ICommand _command_addNewAlert;
        private readonly ICommand _command_deleteAlert;
        private readonly ICommand _command_saveSettings;
    }
}
