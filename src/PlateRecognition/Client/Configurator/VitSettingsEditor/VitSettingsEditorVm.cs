/*
 * Holds the channel's recognition options for the editor as notifying properties, seeded once from
 * a ChannelSettings in the constructor. The lists and flags are taken as they are, with no checks,
 * and nothing here writes them back to a ChannelSettings. IsDbIdVisible is derived from DbId and
 * has no stored value of its own.
 */
using System.Collections.Generic;
using AutoVPRSPlugin;
using GUISDK.Helpers;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    public class VitSettingsEditorVm : BaseViewModel
    {
        public VitSettingsEditorVm(ChannelSettings channelSettings)
        {
            // Each value is read once here, so assigning new values to the ChannelSettings later
            // does not update these properties.
            UsedCountries = channelSettings.UsedCountries;
            AutoVPRSCountries = channelSettings.AutoVPRSCountries;
            UseDnnDetector = channelSettings.UseDnnDetector;
            UseDnnAnalyser = channelSettings.UseDnnAnalyser;
            UsePreciseAnalysis = channelSettings.UsePreciseAnalysis;
            UseExtraAngleAnalysis = channelSettings.UseExtraAngleAnalysis;
            UseExtraRangesAnalysis = channelSettings.UseExtraRangesAnalysis;
            DbId = channelSettings.DbId;
        }

        public List<CheckedCountries> UsedCountries
        {
            get { return NotifyPropertyGet(() => UsedCountries); }
            set { NotifyPropertySet(() => UsedCountries, value); }
        }

        public List<AutoVPRSCountry> AutoVPRSCountries
        {
            get { return NotifyPropertyGet(() => AutoVPRSCountries); }
            set { NotifyPropertySet(() => AutoVPRSCountries, value); }
        }

        public bool UseDnnDetector
        {
            get { return NotifyPropertyGet(() => UseDnnDetector); }
            set { NotifyPropertySet(() => UseDnnDetector, value); }
        }

        public bool UseDnnAnalyser
        {
            get { return NotifyPropertyGet(() => UseDnnAnalyser); }
            set { NotifyPropertySet(() => UseDnnAnalyser, value); }
        }

        public bool UsePreciseAnalysis
        {
            get { return NotifyPropertyGet(() => UsePreciseAnalysis); }
            set { NotifyPropertySet(() => UsePreciseAnalysis, value); }
        }

        public bool UseExtraAngleAnalysis
        {
            get { return NotifyPropertyGet(() => UseExtraAngleAnalysis); }
            set { NotifyPropertySet(() => UseExtraAngleAnalysis, value); }
        }

        public bool UseExtraRangesAnalysis
        {
            get { return NotifyPropertyGet(() => UseExtraRangesAnalysis); }
            set { NotifyPropertySet(() => UseExtraRangesAnalysis, value); }
        }

        public string DbId
        {
            get { return NotifyPropertyGet(() => DbId); }
            set { NotifyPropertySet(() => DbId, value); }
        }

        public bool IsDbIdVisible
        {
            // Computed on each read from DbId: null or empty gives false, so "" gives false and
            // "7" gives true.
            get { return !string.IsNullOrEmpty(DbId); }
        }
    }
}
