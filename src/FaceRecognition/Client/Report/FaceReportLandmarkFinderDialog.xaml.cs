/*
 * Code-behind for a XAML user control that only loads its markup.
 */
using System.Windows.Controls;

namespace FaceRecognition.Client.Report
{
    public partial class FaceReportLandmarkFinderDialog : UserControl
    {
        public FaceReportLandmarkFinderDialog()
        {
            InitializeComponent();
        }
    }
}
