/*
 * Code-behind for the counting report view: it only loads its XAML, and the report that creates it
 * sets its data context.
 */
using System.Windows.Controls;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    /// <summary>
    /// Логика взаимодействия для ParkingCountingReportPresentation.xaml
    /// </summary>
    internal partial class ParkingCountingReportPresentation : UserControl
    {
        public ParkingCountingReportPresentation()
        {
            InitializeComponent();
        }
    }
}
