using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Helpers;
using OrionWsdlService;
using OrionPlugin.Settings;
using OrionPlugin.Service;
using System.ServiceModel;

namespace OrionPlugin.GUI
{
	/// <summary>
	/// General plugin settings & connection to Orion.
	/// </summary>
	internal class GeneralSettingsViewModel : BaseViewModel
	{
		private const int DefaultPort = 8091;
		private const string DefaultAddress = "127.0.0.1";
		
		/// <summary>
		/// Cancels the running connection test.
		/// </summary>
		private CancellationTokenSource _connectionCancelToken;
		
		/// <summary>
		/// Initializes the general settings.
		/// </summary>
		/// <param name="address">The report service address.</param>
		/// <param name="login">The login to Orion Pro.</param>
		/// <param name="password">The password for login.</param>
		/// <param name="isSecure">Is connection secured using SSL.</param>
		public GeneralSettingsViewModel(string address, string login, string password, bool isSecure)
		{
			// The address goes through SplitAddress, so a value without a scheme and port falls
			// back to the default host and port.
			ConnectionStatus = ConnectionTestStatus.NotTested;
			DnsEndPoint parsedAddress = SplitAddress(address);
			Address               = parsedAddress.Host;
			Port                  = parsedAddress.Port;
			Login                 = login;
			Password              = password;
			IsSecureConnectionEnabled = isSecure;

			TestConnectionCommand = new RelayCommand(OnTestConnectionCommandExecuted);
			// Created here so that the first test can cancel it without a null check.
			_connectionCancelToken = new CancellationTokenSource();
		}

		/// <summary>
		/// Event is invoked on changed connection status. This event is invoked on ui thread.
		/// </summary>
		public event Action<ConnectionTestStatus> ConnectionTested;
		
		/// <summary>
		/// The event is invoked after the data was successfully received during the connection test. 
		/// </summary>
		public event Action<List<DeviceItem>> ConnectionSucceeded;
		
		/// <summary>
		/// The command is used to test connection to orion server.
		/// </summary>
		public ICommand TestConnectionCommand { get; }

		/// <summary>
		/// The orion server address.
		/// </summary>
		public string Address
		{
			get { return NotifyPropertyGet(() => Address); }
			set { NotifyPropertySet(() => Address, value); }
		}

		/// <summary>
		/// The login to orion server.
		/// </summary>
		public string Login
		{
			get { return NotifyPropertyGet(() => Login); }
			set { NotifyPropertySet(() => Login, value); }
		}

		/// <summary>
		/// The password to the orion server.
		/// </summary>
		public string Password
		{
			get { return NotifyPropertyGet(() => Password); }
			set { NotifyPropertySet(() => Password, value); }
		}
		
		/// <summary>
		/// The orion server port.
		/// </summary>
		public int Port
		{
			get { return NotifyPropertyGet(() => Port); }
			set { NotifyPropertySet(() => Port, value); }
		}

		/// <summary>
		/// The secure connection is enabled.
		/// </summary>
		public bool IsSecureConnectionEnabled
		{
			get { return NotifyPropertyGet(() => IsSecureConnectionEnabled); }
			set {NotifyPropertySet(() => IsSecureConnectionEnabled, value); }
		}

		/// <summary>
		/// Gets the current connection status.
		/// </summary>
		public ConnectionTestStatus ConnectionStatus
		{
			get { return NotifyPropertyGet(() => ConnectionStatus); }
			private set { NotifyPropertySet(() => ConnectionStatus, value); }
		}

		/// <summary>
		/// Is test connection on progress.
		/// </summary>
		public bool IsCheckingConnection
		{
			get => NotifyPropertyGet(() => IsCheckingConnection);
			private set => NotifyPropertySet(() => IsCheckingConnection, value);
		}

		/// <summary>
		/// Gets new setting from the view model.
		/// </summary>
		public OrionGeneralSettings CreateSettings()
		{
			var settings = new OrionGeneralSettings
			{
				Address = GetConnectionString(Address),
				Login = Login,
				Password = Password,
				IsSecureConnectionEnabled = IsSecureConnectionEnabled
			};

			return settings;
		}

		/// <summary>
		/// Throws if the address is null.
		/// </summary>
		private string GetConnectionString(string address)
		{
			int protocolIndex = address.IndexOf("://", StringComparison.InvariantCultureIgnoreCase);
			string str = protocolIndex == -1 ? address : address.Remove(0, protocolIndex + 3);
			
			str = IsSecureConnectionEnabled ? $"https://{str}:{Port}" : $"http://{str}:{Port}";
			return str;
		}

		private static DnsEndPoint SplitAddress(string socketAddress)
		{
			var socketAddressRegex = new Regex(@"(\w)*://(?<address>(\S)+):(?<port>(\d)*)");
			Match addressMatch = socketAddressRegex.Match(socketAddress);
			string addressGroup = addressMatch.Groups["address"].Value;
			string address = string.IsNullOrEmpty(addressGroup) ? DefaultAddress : addressGroup;
			
			string portGroup = addressMatch.Groups["port"].Value;
			int port = DefaultPort;
			if (!string.IsNullOrEmpty(portGroup))
			{
				if (int.TryParse(portGroup, out port))
				{
					// Ports of 0 or less and of 65535 or more fall back to the default, as do
					// digit strings that overflow int.
					if (port <= 0 || port >= ushort.MaxValue)
						port = DefaultPort; 
				}
				else
				{
					port = DefaultPort;
				}
			}
			
			var endpoint = new DnsEndPoint(address, port);
			return endpoint;
		}
		
		/// <summary>
		/// Each run cancels the previous test's token before making a new one, so a later click
		/// makes any await still running on the old token end in OperationCanceledException. Being
		/// async void, this catches everything it can, and the finally block always raises
		/// ConnectionTested and, unless a newer test has started, clears IsCheckingConnection.
		/// </summary>
		private async void OnTestConnectionCommandExecuted(object obj = null)
		{
			XiderService service = null;
			CancellationTokenSource cancelSource = null;
			try
			{
				_connectionCancelToken.Cancel();
				_connectionCancelToken = new CancellationTokenSource();
				cancelSource = _connectionCancelToken;
				IsCheckingConnection = true;
				
				OrionGeneralSettings settings = CreateSettings();
				service = new XiderService(settings);
				TOperationResultString tokenRequestResult = await Task.Run(() => service.GetLoginTokenAsync(settings.Login, settings.Password), cancelSource.Token);
				cancelSource.Token.ThrowIfCancellationRequested();
				ConnectionStatus = tokenRequestResult.Success 
					? ConnectionTestStatus.TestSuccessful 
					: ConnectionTestStatus.WrongAuth;

				// On failed authentication the device list is not requested, and status WrongAuth
				// is raised from the finally block.
				if(ConnectionStatus == ConnectionTestStatus.WrongAuth)
					return;
					
				var devices = await service.GetDevices(tokenRequestResult.OperationResult, cancelSource.Token);
				cancelSource.Token.ThrowIfCancellationRequested();
				ConnectionStatus = ConnectionTestStatus.TestSuccessful;
				ConnectionSucceeded?.Invoke(devices);
			}
			catch(EndpointNotFoundException endpointEx)
			{
				ConnectionStatus = ConnectionTestStatus.IntegrModuleDisabled;
				LogManager.Instance.LogDebugException(endpointEx, "An error occured while test connection to Orion Pro");
			}
			catch (CommunicationException comEx)
			{
				// A CommunicationException with no WebException inside it is treated as an
				// unreachable host, RemotePcDisabled.
				var innerException = comEx.InnerException as WebException;
				if(innerException == null)
				{
					ConnectionStatus = ConnectionTestStatus.RemotePcDisabled;
					LogManager.Instance.LogException(comEx, "An error occured while test connection to Orion Pro");
				}
				else
				{
					WebExceptionStatus wrongUrlError = innerException.Status;
					// These three statuses are read as the secure flag not matching the server's
					// protocol, e.g. http against an https port.
					bool isWrongProtocol = wrongUrlError == WebExceptionStatus.SendFailure
					                       || wrongUrlError == WebExceptionStatus.ConnectionClosed
					                       || wrongUrlError == WebExceptionStatus.ProtocolError;
					
					if(isWrongProtocol)
					{
						ConnectionStatus = ConnectionTestStatus.WrongProtocol;
						LogManager.Instance.LogException(comEx, "An error occured while test connection to Orion Pro. Wrong protocol.");
					}
					else
					{
						ConnectionStatus = ConnectionTestStatus.RemotePcDisabled;
						LogManager.Instance.LogException(comEx, "An error occured while test connection to Orion Pro");
					}
				}
			}
			catch (TimeoutException inEx)
			{
				ConnectionStatus = ConnectionTestStatus.NetworkError;
				LogManager.Instance.LogException(inEx, "An error occured while test connection to Orion Pro");
			}
			catch (OperationCanceledException)
			{
				// A cancelled test is reported as DevicesLoading, not as a failure, because it was
				// cancelled by a newer test.
				ConnectionStatus = ConnectionTestStatus.DevicesLoading;
			}
			catch (Exception ex)
			{
				ConnectionStatus = ConnectionTestStatus.TestFailure;
				LogManager.Instance.LogException(ex, "An error occured while test connection to Orion Pro");
			}
			finally
			{
				ConnectionTested?.Invoke(ConnectionStatus);
				if (cancelSource == _connectionCancelToken)
					IsCheckingConnection = false;
				
				if (service != null)
				{
					// Disposal runs on its own long-running task with every exception swallowed,
					// so closing the service never blocks the UI thread and no error from it
					// escapes this async void handler.
					var disposeTask = new Task(() =>
					{
						try
						{
							service.Dispose();
						}
						catch
						{
						}
					}, TaskCreationOptions.LongRunning);
					disposeTask.Start();
				}
			}
		}
	}
}
