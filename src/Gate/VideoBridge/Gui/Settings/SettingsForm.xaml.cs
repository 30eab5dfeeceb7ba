/*
 * Code-behind for the settings window, which switches between a connection page and an integration
 * page. A change of credentials on the connection page clears the camera list and restarts
 * SyncThread. UpdateCameras recomputes camera indexes from the current client configuration,
 * stores them in the settings and refreshes the integration page. Closing the window saves
 * settings and only hides it, so the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gate.VideoBridge.Common;
using Localization.Strings;

namespace Gate.VideoBridge.Gui.Settings
{
	// ReSharper disable once UnusedMember.Global
	/// <summary>
	/// SettingsForm.xaml
	/// </summary>
    public partial class SettingsForm
    {
		public static SettingsForm Instance;

		private readonly ConnectionSettingsPage _connectionSettingsPage = new ConnectionSettingsPage();

		private readonly IntegrSettingsPage _integrationSettingsPage = new IntegrSettingsPage();

		private readonly IntegrSettingsPageViewModel _integrationSettingsPageViewModel = new IntegrSettingsPageViewModel();

		public SettingsForm()
		{
			_integrationSettingsPage.DataContext = _integrationSettingsPageViewModel;
			_connectionSettingsPage.CredentialsChanged += RequestNewConfiguration;
			InitializeComponent();
			ShowConnectionSettingsBox();
		}
		public void UpdateCameras()
		{
			// Posted asynchronously to the application dispatcher, so callers on other threads can
			// use it. Errors are logged instead of reaching them.
			Action updateAction = () =>
			{
				try
				{					
					var cameraIndexes = CameraIndexer.UpdateIndexes(
						GateVideoBridgeSettings.Instance.CameraIndexes, ClientConfigHolder.ClientCmnConfig);

					// Written back before the view model reads it, so the indexes saved on closing
					// match the list shown.
					GateVideoBridgeSettings.Instance.CameraIndexes = cameraIndexes;
				    _integrationSettingsPageViewModel.UpdateCameras(cameraIndexes, 
                        ClientConfigHolder.ClientCmnConfig);

				}
				catch (Exception ex)
                {
					Log.Error(ex, string.Empty);
				}
			};
			System.Windows.Application.Current
				.Dispatcher.BeginInvoke(updateAction, SDKCommon.DefaultPluginDispatcherPriority);
		}

		// ReSharper disable once InconsistentNaming
		private void CloseWindow(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TreeViewItem item = e.NewValue as TreeViewItem;
			string selectedItemTag = item?.Tag as string;
			if (selectedItemTag == null)
			{
				return;
			}

			int selectedItemId;
			if (!int.TryParse(selectedItemTag, out selectedItemId))
			{
				return;
			}

			// Tags "1" and "2" select the pages. Unparsable or other tags leave the current page
			// showing.
			switch (selectedItemId)
			{
				case 1:
					ShowConnectionSettingsBox();
					break;
				case 2:
					ShowIntegrParamsBox();
					break;
			}
		}

		private void ShowIntegrParamsBox()
		{
			SettingsField.Content = _integrationSettingsPage;
		}

		private void ShowConnectionSettingsBox()
		{
			SettingsField.Content = _connectionSettingsPage;
		}

		private void RequestNewConfiguration()
		{
		    _integrationSettingsPageViewModel.ClearCameras();
			SyncThread.Instance.Restart();
		}

		// ReSharper disable once InconsistentNaming
		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// The close is cancelled so the window is hidden rather than destroyed, and its pages
			// and handler stay in use.
			e.Cancel = true;
			// ReSharper disable once UseNullPropagation
			IntegrSettingsPage integrationSettingsPage = SettingsField.Content as IntegrSettingsPage;
			// The real-time viewer is cleared only when the integration page is the one showing.
			if (integrationSettingsPage != null)
			{
				integrationSettingsPage.ClearRealTimeViewer();
			}

		    GateVideoBridgeSettings.Instance.SaveSettings();
			Hide();
		}

		// ReSharper disable once InconsistentNaming
		private void OnWindowClosed(object sender, EventArgs e)
		{
			_integrationSettingsPage.Dispose();
			_connectionSettingsPage.CredentialsChanged -= RequestNewConfiguration;
		}
	}
}
