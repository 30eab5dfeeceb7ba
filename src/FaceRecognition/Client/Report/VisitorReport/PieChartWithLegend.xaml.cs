/*
 * Code-behind for a user control laid out in XAML; the constructor only loads that markup.
 */
using System.Windows.Controls;

namespace FaceRecognition.Client.Report.VisitorReport
{
    public partial class PieChartWithLegend : UserControl
    {
        public PieChartWithLegend()
        {
            InitializeComponent();
        }
    }
}
