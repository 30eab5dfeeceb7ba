using System.Windows.Controls;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    /// <summary>The counting report's settings view; BaseParkingCountingReport gives it ParkingCountingReportSettingsVm as its DataContext.</summary>
    internal class ParkingCountingReportSettings : UserControl
    {
    }
}
