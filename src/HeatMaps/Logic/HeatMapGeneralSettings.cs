using System;
using System.IO;
using Gardalor.Analysis.TrackerNS;

namespace HeatMaps.Logic
{
    /// <summary>
    /// General heat map storage settings.
    /// </summary>
    [Serializable]
    public class HeatMapGeneralSettings
    {
        public PeopleCountingReportPeriodDuration SaveHMDataUnloadPeriod { get; set; }         // Отвечает за то, как надолго хранить данные тепловых карт. Данные тепловой карты

        public string PathToSavedHMData { get; set; }                                 // Путь к данным тепловой карты


        public HeatMapGeneralSettings()
        {
            // Defaults to one day of retention.
            this.SaveHMDataUnloadPeriod = PeopleCountingReportPeriodDuration.Day;
            // Default location is a "Logs_HeatMapsData" folder under the shared application config
            // path.
            this.PathToSavedHMData = Path.Combine(PluginContext.AppInfo.CommonApplicationConfigPath, string.Format("Logs_{0}", new object[] { "HeatMapsData" }));
        }

        // 037's HeatMapAnalystClient keeps a copy of the settings its window returns.
        public HeatMapGeneralSettings(HeatMapGeneralSettings settings)
        {
            this.SaveHMDataUnloadPeriod = settings.SaveHMDataUnloadPeriod;
            this.PathToSavedHMData = settings.PathToSavedHMData;
        }
    }
}
