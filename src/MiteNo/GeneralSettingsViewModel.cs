/*
 * Holds the server part of the settings dialog, working on a private clone of the initial general
 * settings so that edits don't reach the caller's object until CurrentSettings is read back. The
 * test command starts an asynchronous connection check with those settings. IsCheckingConnection
 * stays true until the check completes, and then ConnectionStatus takes its result.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Controls;

namespace MiteNo
{
	internal class GeneralSettingsViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Readonly, so CurrentSettings always returns this one instance and edits change its
		/// fields in place.
		/// </summary>
		private readonly RusGuardGeneralSettings _currentSettings;
		private readonly IMcLogger _logger;

		private bool _isCheckingConnection;
		private ConnectionStatus _connectionStatus;

		private GeneralSettingsViewModel()
		{
			TestConnectionCommand = new RelayCommand(OnTestConnectionCommand);
		}

		/// <summary>
		/// Creates view model using initial settings
		/// </summary>
		/// <param name="initialSettings">Initial settings</param>
		public GeneralSettingsViewModel(RusGuardGeneralSettings initialSettings, IMcLogger logger) : this()
		{
			_currentSettings = initialSettings.DeepClone();
			_logger = logger;
		}

		/// <summary>
		/// Checks connection
		/// </summary>
		public ICommand TestConnectionCommand { get; private set; }

		/// <summary>
		/// Current settings
		/// </summary>
		public RusGuardGeneralSettings CurrentSettings
		{
			get { return _currentSettings; }
		}

		/// <summary>
		/// True if connection check is in progress
		/// </summary>
		public bool IsCheckingConnection
		{
			get
			{
				return _isCheckingConnection;
			}
			private set
			{
				// An unchanged value raises no event.
				if (_isCheckingConnection == value)
					return;

				_isCheckingConnection = value;
				RaisePropertyChanged("IsCheckingConnection");
			}
		}

		/// <summary>
		/// Connection status
		/// </summary>
		public ConnectionStatus ConnectionStatus
		{
			get
			{
				return _connectionStatus;
			}
			private set
			{
				if (_connectionStatus == value)
					return;

				_connectionStatus = value;
				RaisePropertyChanged("ConnectionStatus");
			}
		}

		private void OnTestConnectionCommand(object obj)
		{
			IsCheckingConnection = true;
			// ContinueWith uses TaskScheduler.Current, so the continuation is not bound to the UI
			// thread. If the task faulted, t.Result throws and the status is not updated.
			RusGuardClient.TestConnectionAsync(_currentSettings, _logger).ContinueWith((t) =>
				{
					IsCheckingConnection = false;
					ConnectionStatus = t.Result;
				});
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Virtual, so a derived class can change how notifications are raised.
		/// </summary>
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			var tmp = PropertyChanged;
			if (null != tmp)
				tmp(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
