using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gardalor;
using AutoVPRSPlugin;
using GUISDK.Helpers;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Configurator.Common.ParkingZones
{
    /// <summary>
    /// The parking zones part of the Vit settings window (VitSettingsVm): the general settings' zones, edited here and
    /// written back into the general settings the window saves.
    /// </summary>
    internal class ParkingZonesSettingsVm : BaseViewModel
    {
        public ParkingZonesSettingsVm(
            List<ParkingZoneSettings> parkingZones,
            ISecObjectDescription hostSettings,
            Guid entityTypeEventModule,
            GeneralSettings generalSettings,
            IPluginsConfigReader configReader)
        {
            // Copies, so that a cancelled window leaves the loaded settings as they were.
            ParkingZones = new ObservableCollection<ParkingZoneSettings>(
                (parkingZones ?? new List<ParkingZoneSettings>()).Select(Copy));
        }

        public ObservableCollection<ParkingZoneSettings> ParkingZones
        {
            get => NotifyPropertyGet(() => ParkingZones);
            private set => NotifyPropertySet(() => ParkingZones, value);
        }

        public void UpdateGeneralSettings(GeneralSettings generalSettings)
        {
            generalSettings.ParkingZones = ParkingZones.Select(Copy).ToList();
        }

        private static ParkingZoneSettings Copy(ParkingZoneSettings zone)
        {
            return new ParkingZoneSettings
            {
                ZoneId = zone.ZoneId,
                ZoneName = zone.ZoneName,
                MaxCount = zone.MaxCount,
                AllChannels = new List<Guid>(zone.AllChannels ?? new List<Guid>()),
                MaxAllowedTimeMinutes = zone.MaxAllowedTimeMinutes
            };
        }
    }
}
