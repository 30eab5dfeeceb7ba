/*
 * Holds two serializable heat-map data settings, an unload period and a save folder. The default
 * constructor reads PluginContext.AppInfo, so PluginContext.Initialize must have run.
 */
using Gardalor.Analysis.TrackerNS;
using System;
using System.IO;

namespace HeatMaps.Common
{
    [Serializable, GardalorSerializable]
    public class HeatMapGeneralSettings
    {
        public PeopleCountingReportPeriodDuration SaveHMDataUnloadPeriod { get; set; }
        public string PathToSavedHMData { get; set; }

        public HeatMapGeneralSettings()
        {
            SaveHMDataUnloadPeriod = PeopleCountingReportPeriodDuration.Hour;
            // The default folder is "Logs_HeatMapsData" under the common application config path.
            PathToSavedHMData = Path.Combine(PluginContext.AppInfo.CommonApplicationConfigPath,
                            string.Format("Logs_{0}", "HeatMapsData"));
        }

        /// <summary>
        /// Copies both values. A null argument throws when it is first read.
        /// </summary>
        public HeatMapGeneralSettings(HeatMapGeneralSettings generalSettings)
        {
            SaveHMDataUnloadPeriod = generalSettings.SaveHMDataUnloadPeriod;
            PathToSavedHMData = generalSettings.PathToSavedHMData;

        }
    }
}
