/*
 * Hosts a live camera preview inside a settings page. The constructor builds an RtViewer,
 * initializes it and places it in CameraPreviewBox. Selecting a camera in ChannelsListView
 * switches the viewer to that camera's channel. FilterCameras attaches a name filter to the list's
 * default view, and that filter reads CameraFilterPattern each time it runs. Dispose releases the
 * viewer.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Helpers;
using static Localization.Strings.Plugins.Integration.Gate.GateVideoBridge.Settings;

namespace Gate.VideoBridge.Gui.Settings
{
	//ReSharper disable once UnusedMember.Global

	/// <summary>
	/// IntegrSettingsPage.xaml
	/// </summary>
	internal partial class IntegrSettingsPage : IDisposable
	{
		private readonly RtViewer _realTimeViewer;

		public IntegrSettingsPage()
		{
		    this.InitializeComponent();

			if (_realTimeViewer == null)
            {
			    // Double.NaN is WPF's automatic size, so the viewer takes its size from
			    // CameraPreviewBox.
			    _realTimeViewer = new RtViewer
			    {
			        Margin = new System.Windows.Thickness(5, 5, 5, 5),
			        Height = Double.NaN,
			        Width = Double.NaN,
			    };

			    _realTimeViewer.Initialize(new RtViewerInitParams());
			    CameraPreviewBox.Content = _realTimeViewer;
			    _realTimeViewer.UpdateLayout();
            }
        }

		public void Dispose()
        {
		    if (_realTimeViewer != null)
		    {
		        _realTimeViewer.Dispose();
		        CameraPreviewBox = null;
		    }
        }

		public void ClearRealTimeViewer()
		{
		    _realTimeViewer?.ClearViewer();
		}

        private void OnChannelsListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
		    CameraViewModel camera = ChannelsListView.SelectedItem as CameraViewModel;
			// A cleared selection or a non-camera item gives null, and the viewer is left
			// unchanged.
			if (camera == null)
			{
				return;
			}

			_realTimeViewer.GoToChannel(camera.Camera.Id);
        }

        private void FilterCameras(object sender, System.Windows.RoutedEventArgs e)
        {
            CollectionView cameraCollection = 
                (CollectionView)CollectionViewSource.GetDefaultView(ChannelsListView.ItemsSource);

			// Assigning Filter makes the view re-evaluate every item against the current pattern
			// text.
			cameraCollection.Filter = FilterCameraName;
        }

		private bool FilterCameraName(object cameraListItem)
		{
			CameraViewModel camera = cameraListItem as CameraViewModel;
			if (camera == null)
			{
				return false;
			}

			string cameraFilterPattern = CameraFilterPattern.Text;
			// A blank or whitespace-only pattern shows every camera.
			if (string.IsNullOrEmpty(cameraFilterPattern) || string.IsNullOrWhiteSpace(cameraFilterPattern))
			{
				return true;
			}

			return camera.Camera.Name.ContainsInvariantIgnoreCase(cameraFilterPattern);
		}
	}
}
