/*
 * View models for the integration settings page. The page shows a camera list that pairs each
 * configured channel with its index, plus an error message that is set whenever the list is
 * cleared. UpdateCameras rebuilds the list from a configuration and an index map and blanks the
 * message. ClearCameras empties the list and restores the message.
 */
using System.Collections.Generic;
using Gardalor.Config;
using GUISDK.Helpers;

using static Localization.Strings.Plugins.Integration.Gate.GateVideoBridge.Settings;
using System;

namespace Gate.VideoBridge.Gui.Settings
{
	internal class IntegrSettingsPageViewModel : BaseViewModel
    {
		public IntegrSettingsPageViewModel()
		{
		    Cameras = new List<CameraViewModel>();
			CameraListErrorMessage = IntegrationSettings.CameraListErrorMessage;
		}

		public List<CameraViewModel> Cameras
        {
			get { return NotifyPropertyGet(() => Cameras);}
			private set { NotifyPropertySet(() => Cameras, value); }
        }

		public string CameraListErrorMessage
		{
			get { return NotifyPropertyGet(() => CameraListErrorMessage); }
			private set { NotifyPropertySet(() => CameraListErrorMessage, value); }
		}

		public void UpdateCameras(IReadOnlyDictionary<Guid, int> cameraIndexes, CommonConfig config)
		{
			List<CameraViewModel> cameraViewModels = new List<CameraViewModel>();

			var securityChannels = config.ChannelsConfig.SecChannels;
			foreach (var camera in securityChannels)
			{
				// Throws KeyNotFoundException for a channel missing from the map, so the map must
				// come from CameraIndexer.UpdateIndexes run on the same configuration.
				int index = cameraIndexes[camera.Id];
				CameraViewModel viewModel = new CameraViewModel(camera, index);
				cameraViewModels.Add(viewModel);
			}

			CameraListErrorMessage = string.Empty;
			// A new list is assigned instead of mutating the old one, so the property setter and
			// its change notification run.
			Cameras = cameraViewModels;
		}

		public void ClearCameras()
		{
			Cameras = new List<CameraViewModel>();
			CameraListErrorMessage = IntegrationSettings.CameraListErrorMessage;
		}
    }

	public class CameraViewModel : BaseViewModel
    {
		public CameraViewModel(SecChannel camera, int cameraIndex)
		{
			Camera = camera;
			CameraIndex = cameraIndex;
		}

		public SecChannel Camera
		{
			get { return NotifyPropertyGet(() => Camera); }
			private set { NotifyPropertySet(() => Camera, value); }
		}

		public int CameraIndex
		{
			get { return NotifyPropertyGet(() => CameraIndex); }
			private set { NotifyPropertySet(() => CameraIndex, value); }
		}
    }
}
