/*
 * Carries one report filter string as plugin report settings; it is set once in the constructor
 * and is read-only afterwards.
 */
using Gardalor.GUI.Reports;

namespace PlateRecognition.Client.Report
{
    internal class CarPluginReportSettings : IPluginReportSettings
    {
        public string FilterString { get; }
        public CarPluginReportSettings(string filterString)
        {
            FilterString = filterString;
        }
    }
}
