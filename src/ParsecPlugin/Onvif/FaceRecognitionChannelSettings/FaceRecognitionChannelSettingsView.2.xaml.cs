/*
 * Code-behind that, whenever the data context changes, hands the view's DeviceTree control to the
 * new settings view model so it can build its access-point tree.
 */
using System.Windows.Controls;
using ParsecPlugin.Onvif.ExternalAuthorization;
using GUISDK;

namespace ParsecPlugin.Onvif.FaceRecognitionChannelSettings
{
    /// <summary>
    /// Interaction logic for FaceRecognitionChannelSettingsView.xaml
    /// </summary>
    internal partial class FaceRecognitionChannelSettingsView : UserControl
    {
        public FaceRecognitionChannelSettingsView()
        {
            InitializeComponent();
        }

        private void Root_OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The cast assumes the new data context is always this view model.
            var viewModel = (FaceRecognitionChannelSettingsViewModel)e.NewValue;
            viewModel.SetDeviceTree(DeviceTree);
        }
    }
}
