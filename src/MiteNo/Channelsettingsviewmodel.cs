/*
 * Edits the filter settings of one channel. Before LoadChannelSettingsAsync it only holds the
 * settings it was created with and hands them back unchanged. After loading, it keeps the
 * authorized client and fills the message-type, employee and driver filter view models.
 * GetChannelSettings then rebuilds the settings from those three view models. The property setters
 * raise PropertyChanged only when the value actually changes, and Dispose releases the client
 * stored during loading.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MiteNo
{
	internal class ChannelSettingsViewModel : IDisposable, INotifyPropertyChanged
	{
		private RusGuardChannelSettings _settings;

		private RusGuardClient _client;
		private bool _isConnected;
		private MessageTypeFilterViewModel _messageTypeFilterViewModel;
		private EmployeeFilterViewModel _employeeFilterViewModel;
		private DriverFilterViewModel _driverFilterViewModel;

		/// <summary>
		/// This constructor is private, so instances come from Create. The view model starts
		/// disconnected, with three empty filter view models that are filled later by
		/// LoadChannelSettingsAsync.
		/// </summary>
		private ChannelSettingsViewModel(RusGuardChannelSettings initialSettings)
		{
			IsConnected = false;
			_settings = initialSettings;
			MessageTypeFilterViewModel = new MessageTypeFilterViewModel();
			EmployeeFilterViewModel = new EmployeeFilterViewModel();
			DriverFilterViewModel = new DriverFilterViewModel();
		}

		/// <summary>
		/// A client exists only after LoadChannelSettingsAsync has run, so Dispose does nothing if
		/// loading never happened.
		/// </summary>
		public void Dispose()
		{
			if (_client != null)
			{
				_client.Dispose();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsConnected
		{
			get
			{
				return _isConnected;
			}
			set
			{
				// Returning early on an unchanged value prevents redundant notifications to bound
				// views.
				if (value == _isConnected)
				{
					return;
				}
				_isConnected = value;
				OnPropertyChanged("IsConnected");
			}
		}

		public MessageTypeFilterViewModel MessageTypeFilterViewModel
		{
			get
			{
				return _messageTypeFilterViewModel;
			}
			private set
			{
				// The cast to object makes this a reference comparison, so only assigning a
				// different instance raises the event.
				if ((object)value == _messageTypeFilterViewModel)
				{
					return;
				}
				_messageTypeFilterViewModel = value;
				OnPropertyChanged("MessageTypeFilterViewModel");
			}
		}

		public EmployeeFilterViewModel EmployeeFilterViewModel
		{
			get
			{
				return _employeeFilterViewModel;
			}
			private set
			{
				if ((object)value == _employeeFilterViewModel)
				{
					return;
				}
				_employeeFilterViewModel = value;
				OnPropertyChanged("EmployeeFilterViewModel");
			}
		}

		public DriverFilterViewModel DriverFilterViewModel
		{
			get
			{
				return _driverFilterViewModel;
			}
			set
			{
				if ((object)value == _driverFilterViewModel)
				{
					return;
				}
				_driverFilterViewModel = value;
				OnPropertyChanged("DriverFilterViewModel");
			}
		}

		/// <summary>
		/// IsConnected is set before the loads start, so it stays true even if a load throws. The
		/// three loads run one after another, and a failure in one stops the later ones.
		/// </summary>
		public async Task LoadChannelSettingsAsync(RusGuardChannelSettings initialSettings, RusGuardClient authorizedClient)
		{
			IsConnected = true;
			_settings = initialSettings;
			_client = authorizedClient;

			await Task.Run(() => MessageTypeFilterViewModel.LoadMessageTypesAsync(initialSettings.MsgTypeFilterSettings, authorizedClient));
			await Task.Run(() => EmployeeFilterViewModel.LoadEmployeeFilterViewModelAsync(initialSettings.EmployeeFilterSettings, authorizedClient));
			await Task.Run(() => DriverFilterViewModel.LoadDriverFilterViewModelAsync(initialSettings.DriverFilterSettings, authorizedClient));
		}

		public static ChannelSettingsViewModel Create(RusGuardChannelSettings initialSettings)
		{
			return new ChannelSettingsViewModel(initialSettings);
		}

		public RusGuardChannelSettings GetChannelSettings()
		{
			// While disconnected, this returns the same settings instance that was passed in.
			if (!IsConnected)
			{
				return _settings;
			}
			MsgTypeFilterSettings msgTypeFilterSettings = MessageTypeFilterViewModel.GetMsgTypeFilterSettings();
			EmployeeFilterSettings employeeFilterSettings = EmployeeFilterViewModel.GetEmployeeFilterSettings();
			DriverFilterSettings driverFilterSettings = DriverFilterViewModel.GetDriverFilterSettings();
			// When connected, a new instance is built from the current filter state, so edits made
			// in the three view models are reflected.
			return new RusGuardChannelSettings
			{
				MsgTypeFilterSettings = msgTypeFilterSettings,
				EmployeeFilterSettings = employeeFilterSettings,
				DriverFilterSettings = driverFilterSettings
			};
		}

		/// <summary>
		/// Every setter passes its name explicitly, so CallerMemberName is only a fallback.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
