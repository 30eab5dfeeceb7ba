using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Gardalor;

namespace MiteNo
{
	internal class RusGuardSettingsViewModel : IDisposable
	{
		private ChannelSettingsLoaderViewModel _channelSettingsLoaderVm;
		private GeneralSettingsViewModel _generalSettingsVm;
		/// <summary>
		/// Creates view amodel using initial settings
		/// </summary>
		/// <param name="settings">Initail Plugin settings</param>
		/// <param name="logger">Logger used for notifications</param>
		public RusGuardSettingsViewModel(PluginSettings settings, IMcLogger logger)
		{
			// General settings must be created first, since the channel loader reads
			// GeneralSettingsVm.CurrentSettings in its constructor.
			GeneralSettingsVm = new GeneralSettingsViewModel(
				(RusGuardGeneralSettings)settings.generalSettings, logger);
			ChannelSettingsLoaderVm = new ChannelSettingsLoaderViewModel(this,
				(RusGuardChannelSettings)settings.channelSpecificSettings, logger);
		}

		public void Dispose()
		{
			// Only the channel loader owns resources; the general settings view model has nothing
			// to release.
			ChannelSettingsLoaderVm.Dispose();
		}

		/// <summary>
		/// General (server) settings-related view model
		/// </summary>
		public GeneralSettingsViewModel GeneralSettingsVm
		{
			get
			{
				return _generalSettingsVm;
			}
			set
			{
				_generalSettingsVm = value;
			}
		}

		/// <summary>
		/// Channel settings-related view model
		/// </summary>
		public ChannelSettingsLoaderViewModel ChannelSettingsLoaderVm
		{
			get
			{
				return _channelSettingsLoaderVm;
			}
			set
			{
				if (_channelSettingsLoaderVm == value)
					return;
				_channelSettingsLoaderVm = value;
				// The class declares PropertyChanged but does not implement
				// INotifyPropertyChanged, so WPF bindings will not subscribe to it.
				RaisePropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Reloads channel settings based on Server Settings
		/// </summary>
		public void ReloadChannelSettings()
		{
			// Fire-and-forget: the async void call returns at its first await, so the dialog can
			// open while loading continues.
			ChannelSettingsLoaderVm.ReloadChannelSettingsAsync(null);
		}

		private void RaisePropertyChanged([CallerMemberName]string propertyName = null)
		{
			var tmp = PropertyChanged;
			if (null != tmp)
				tmp(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
