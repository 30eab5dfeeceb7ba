/*
 * Holds the channel part of the settings dialog and rebuilds it from the live server settings on
 * request. A reload snapshots the general settings, keeps the current channel selection, connects
 * a client and loads a fresh ChannelSettingsViewModel, then swaps it in and disposes the old one.
 * A newer reload cancels a pending one through the shared token source. IsLoadingInProgress is
 * raised while a reload runs, and the reload command can run only while the snapshot differs from
 * the live settings.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Controls;

namespace MiteNo
{
	internal class ChannelSettingsLoaderViewModel : IDisposable, INotifyPropertyChanged
	{
		private readonly RusGuardSettingsViewModel _settings;
		private readonly IMcLogger _logger;
		private RusGuardGeneralSettings _currentServerSettings;
		private RusGuardChannelSettings _currentChannelSettings;
		private CancellationTokenSource _cancelLoadChannelSettingsTokenSource;
		private ChannelSettingsViewModel _channelSettingsVm;
		private bool _isLoadingInProgress;

		private ChannelSettingsLoaderViewModel()
		{
			// The public constructor chains to this one, so every instance gets the command and
			// its can-execute check.
			ReloadChannelSettings = new RelayCommand(ReloadChannelSettingsAsync, OnCanExecuteReloadChannelSettings);
		}

		/// <summary>
		/// Creates channel settings loader view model
		/// </summary>
		/// <param name="settings">Plugin settings view model</param>
		/// <param name="channelSpecificSettings">Pre-loaded channel settings</param>
		/// <param name="logger">Logger used for notifications</param>
		public ChannelSettingsLoaderViewModel(RusGuardSettingsViewModel settings,
		                                      RusGuardChannelSettings channelSpecificSettings, IMcLogger logger) : this()
		{
			ChannelSettingsVm = ChannelSettingsViewModel.Create(channelSpecificSettings);
			_settings = settings;
			_logger = logger;
			// This is the same instance as the live settings, not a copy; the first reload
			// replaces it with a clone.
			_currentServerSettings = settings.GeneralSettingsVm.CurrentSettings;
			_currentChannelSettings = channelSpecificSettings;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Retrieves current channel settings
		/// </summary>
		/// <returns>Serializable channel settings</returns>
		public RusGuardChannelSettings GetCurrentChannelSettings()
		{
			return ChannelSettingsVm.GetChannelSettings();
		}

		/// <summary>
		/// Command that reloads channel settings
		/// </summary>
		public ICommand ReloadChannelSettings { get; private set; }
		/// <summary>
		/// Current channel settings
		/// </summary>
		public ChannelSettingsViewModel ChannelSettingsVm
		{
			get
			{
				return _channelSettingsVm;
			}
			private set
			{
				if (_channelSettingsVm == value)
					return;
				_channelSettingsVm = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// True if the settings are being loaded
		/// </summary>
		public bool IsLoadingInProgress
		{
			get
			{
				return _isLoadingInProgress;
			}
			private set
			{
				if (_isLoadingInProgress == value)
					return;
				_isLoadingInProgress = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Reloads RusGuard-specific settings
		/// </summary>
		/// <param name="obj">Not used</param>
		public async void ReloadChannelSettingsAsync(object obj = null)
		{
			try
			{
				// A clone is taken so that later edits to the live settings make
				// OnCanExecuteReloadChannelSettings see a difference.
				_currentServerSettings = _settings.GeneralSettingsVm.CurrentSettings.DeepClone();
				// try to retrieve current channel ID
				if (ChannelSettingsVm != null && ChannelSettingsVm.IsConnected)
				{
					// When connected, the user's current selection is read back so that the new
					// view model is loaded with it; otherwise the last stored channel settings are
					// reused.
					_currentChannelSettings = ChannelSettingsVm.GetChannelSettings();
				}

				IsLoadingInProgress = true;

				var newChannels = await CreateChannelSettingsVmAsync();

				// The old view model is disposed only after the new one is ready, so the view
				// keeps showing it while loading runs.
				if (ChannelSettingsVm != null)
					ChannelSettingsVm.Dispose();

				ChannelSettingsVm = newChannels;
			}
			catch (Exception ex)
			{
				// The method is async void, so any exception not caught here would escape to the
				// synchronization context instead of to the caller.
				_logger.LogException(ex, "Error while reloading RusGuard channel settings");
			}
			finally
			{
				IsLoadingInProgress = false;
			}
		}

		/// <summary>
		/// Disposes the view model
		/// </summary>
		public void Dispose()
		{
			if (_cancelLoadChannelSettingsTokenSource != null)
				_cancelLoadChannelSettingsTokenSource.Dispose();

			ChannelSettingsVm.Dispose();
		}

		private bool OnCanExecuteReloadChannelSettings(object obj)
		{
			// The snapshot is compared with the live settings through Equals; the result depends
			// on how RusGuardGeneralSettings defines equality.
			return !_currentServerSettings.Equals(_settings.GeneralSettingsVm.CurrentSettings);
		}

		private async Task<ChannelSettingsViewModel> CreateChannelSettingsVmAsync()
		{
			// cancel the previous call
			if (_cancelLoadChannelSettingsTokenSource != null)
			{
				// A reload that is still pending is cancelled before its token source is replaced.
				_cancelLoadChannelSettingsTokenSource.Cancel();
				_cancelLoadChannelSettingsTokenSource.Dispose();
			}
			_cancelLoadChannelSettingsTokenSource = new CancellationTokenSource();
			var cancelToken = _cancelLoadChannelSettingsTokenSource.Token;

			// Captured before any await, so this value is passed to LoadChannelSettingsAsync.
			var currentChannelSettings = _currentChannelSettings;

			try
			{
				// The client is built from the live settings, not from the snapshot taken by the
				// caller.
				var client = RusGuardClient.CreateClient(_settings.GeneralSettingsVm.CurrentSettings);

				await client.ConnectAsync();

				var model = ChannelSettingsViewModel.Create(
					_currentChannelSettings);

				await model.LoadChannelSettingsAsync(currentChannelSettings, client);

				return model;
			}
			catch (Exception ex)
			{
				_logger.LogException(ex, "Error creating ChannelSettingsVm");

				// On failure, a view model without a client is returned, built from the stored
				// channel settings, so the view still has something to bind to.
				return ChannelSettingsViewModel.Create(currentChannelSettings);
			}
			finally
			{
				// If this call was cancelled by a newer one, this throws
				// OperationCanceledException, which replaces the return value; the caller logs it
				// and keeps its current view model.
				cancelToken.ThrowIfCancellationRequested();
			}
		}

		private void RaisePropertyChanged([CallerMemberName]string propertyName = null)
		{
			// The handler is copied to a local so that it cannot become null between the check and
			// the call.
			var tmp = PropertyChanged;
			if (null != tmp)
				tmp(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
