/*
 * Code-behind for a settings control that only loads its XAML layout and holds no state or logic
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;

using FaceRecognition.Client.Common;
using FaceRecognition.Settings;

namespace FaceRecognition.Client.Report
{
    /// <summary>
    /// Логика взаимодействия для WorkTimeTrackingReportSettings.xaml
    /// </summary>
    internal partial class WorkTimeTrackingReportSettings : UserControl
    {
        public WorkTimeTrackingReportSettings()
        {
            InitializeComponent();
        }
    }
}
