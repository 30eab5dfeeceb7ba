/*
 * Backs the general connection settings: server address, port, login, password and whether HTTPS
 * is used. The constructor splits a stored URL into host and port, and GetSettings joins them back
 * with a scheme chosen from IsSecureConnectionEnabled. TestConnectionCommand runs
 * OnTestConnection, which logs in, loads devices by section, and maps the outcome or exception
 * type to a ConnectionTestStatus. Each new test cancels the previous one through a shared
 * CancellationTokenSource, so only the latest run reports through ConnectionTestStatusChanged and
 * DevicesLoaded.
 */
using Gardalor.GUI;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using OrionPlugin.GUI;
using OrionPlugin.Settings;
using OrionWsdlService;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

#nullable enable

internal class GeneralSettingsViewModel : BaseViewModel
{
	private const int DefaultPort = 8091;

	/// <summary>
	/// Host used when the stored address does not match the URL pattern or has an empty host part.
	/// </summary>
	private const string DefaultAddress = "127.0.0.1";

	/// <summary>
	/// OnTestConnection cancels and replaces this source at the start of every run, which lets an
	/// older run see that it has been superseded.
	/// </summary>
	private CancellationTokenSource _connectionCheckCancellationToken;

	private readonly ICommand _testConnectionCommand;

	public string Address
	{
		get
		{
			return NotifyPropertyGet(() => Address);
		}
		set
		{
			NotifyPropertySet(() => Address, value);
		}
	}

	public ICommand TestConnectionCommand => _testConnectionCommand;

	public string Login
	{
		get
		{
			return NotifyPropertyGet(() => Login);
		}
		set
		{
			NotifyPropertySet(() => Login, value);
		}
	}

	public string Password
	{
		get
		{
			return NotifyPropertyGet(() => Password);
		}
		set
		{
			NotifyPropertySet(() => Password, value);
		}
	}

	public int Port
	{
		get
		{
			return NotifyPropertyGet(() => Port);
		}
		set
		{
			NotifyPropertySet(() => Port, value);
		}
	}

	public bool IsSecureConnectionEnabled
	{
		get
		{
			return NotifyPropertyGet(() => IsSecureConnectionEnabled);
		}
		set
		{
			NotifyPropertySet(() => IsSecureConnectionEnabled, value);
		}
	}

	public ConnectionTestStatus ConnectionStatus
	{
		get
		{
			return NotifyPropertyGet(() => ConnectionStatus);
		}
		private set
		{
			NotifyPropertySet(() => ConnectionStatus, value);
		}
	}

	public bool IsCheckingConnection
	{
		get
		{
			return NotifyPropertyGet(() => IsCheckingConnection);
        }
        private set
        {
            NotifyPropertySet(() => IsCheckingConnection, value);
        }
    }

    public event Action<ConnectionTestStatus>? ConnectionTestStatusChanged;

    public event Action<List<SectionDevices>>? DevicesLoaded;


	public GeneralSettingsViewModel(string address, string login, string password, 
        bool isSecureConnectionEnabled)
	{
		ConnectionStatus = ConnectionTestStatus.NotTested;
		// Only host and port are kept; any scheme in the stored address is dropped and rebuilt
		// later from IsSecureConnectionEnabled.
		DnsEndPoint textUrl = TryParseUrl(address);
		Address = textUrl.Host;
		Port = textUrl.Port;
		Login = login;
		Password = password;
		IsSecureConnectionEnabled = isSecureConnectionEnabled;
		_testConnectionCommand = new RelayCommand(OnTestConnection);
		_connectionCheckCancellationToken = new CancellationTokenSource();
	}

	/// <summary>
	/// OnTestConnection also calls this, so a test uses the current property values rather than the
	/// ones passed to the constructor.
	/// </summary>
	public OrionGeneralSettings GetSettings()
	{
		return new OrionGeneralSettings
		{
			Address = BuildAddress(Address),
			Login = Login,
			Password = Password,
			IsSecureConnectionEnabled = IsSecureConnectionEnabled
		};
	}

	private string BuildAddress(string rawAddress)
	{
		int schemeEnd = rawAddress.IndexOf("://", StringComparison.InvariantCultureIgnoreCase);
		string address = ((schemeEnd == -1) ? rawAddress : rawAddress.Remove(0, schemeEnd + 3));
		address = ((!IsSecureConnectionEnabled) ? $"http://{address}:{Port}" : $"https://{address}:{Port}");
		return address;
	}

	private static DnsEndPoint TryParseUrl(string rawAddress)
	{
		Regex regex = new Regex("(\\w)*://(?<address>(\\S)+):(?<port>(\\d)*)");
		Match match = regex.Match(rawAddress);
		string parsedAddress = match.Groups["address"].Value;
		string host = (string.IsNullOrEmpty(parsedAddress) ? DefaultAddress : parsedAddress);
		string portText = match.Groups["port"].Value;
		int port = DefaultPort;
		if (!string.IsNullOrEmpty(portText))
		{
			if (int.TryParse(portText, out port))
			{
				// Only ports 1 through 65534 are kept; any other value becomes DefaultPort.
				if (port <= 0 || port >= 65535)
				{
					port = DefaultPort;
				}
			}
			else
			{
				// Reached when the digits overflow int; TryParse has left port at 0, so it is
				// reset.
				port = DefaultPort;
			}
		}
		return new DnsEndPoint(host, port);
	}

	private async void OnTestConnection(object? obj = null)
	{
		OrionApiClient? orionService = null;
		// Cancelling the previous source makes a run still awaiting see its own token as
		// cancelled, so it stops reporting and leaves the UI state to this run.
		_connectionCheckCancellationToken.Cancel();
		_connectionCheckCancellationToken = new CancellationTokenSource();
		CancellationToken token = _connectionCheckCancellationToken.Token;
		IsCheckingConnection = true;
		try
		{
			OrionGeneralSettings settings = GetSettings();
			orionService = new OrionApiClient(settings);
			// If this run is already superseded, Task.Run throws OperationCanceledException
			// without calling the client; the check on the next line catches a cancellation that
			// arrives while the login is in flight.
			TOperationResultString operationResult = await Task.Run(() => orionService.GetLoginTokenAsync(settings.Login, settings.Password), token);
			token.ThrowIfCancellationRequested();
			// Connected is only an intermediate value here; listeners are notified in finally, so
			// they see TestSuccessful or the final error instead.
			ConnectionStatus = ((!operationResult.Success) ? ConnectionTestStatus.WrongAuth : ConnectionTestStatus.Connected);
			if (ConnectionStatus == ConnectionTestStatus.WrongAuth)
			{
				return;
			}
			List<SectionDevices> devices = await orionService.LoadDevicesBySectionAsync(operationResult.OperationResult, token);
			token.ThrowIfCancellationRequested();
			ConnectionStatus = ConnectionTestStatus.TestSuccessful;
			DevicesLoaded?.Invoke(devices);
		}
        catch (EndpointNotFoundException ex)
		{
			// EndpointNotFoundException derives from CommunicationException, so this catch must
			// stay before the next one; it is logged only at debug level.
			ConnectionStatus = ConnectionTestStatus.IntegrModuleDisabled;
			OrionIntegrationPlugin.Logger.LogDebugException(ex, "An error occured while test connection to Orion Pro");
		}
		catch (CommunicationException ex)
		{
			// A CommunicationException with no inner WebException is reported as the remote PC
			// being unreachable.
			WebException? innerException = ex.InnerException as WebException;
			if (innerException == null)
			{
				ConnectionStatus = ConnectionTestStatus.RemotePcDisabled;
				OrionIntegrationPlugin.Logger.LogException(ex, "An error occured while test connection to Orion Pro");
				return;
			}
			bool isWrongProtocol;
			// SendFailure, ConnectionClosed and ProtocolError count as the wrong protocol choice;
			// any other status is reported as RemotePcDisabled.
			switch (innerException.Status)
			{
				case WebExceptionStatus.SendFailure:
				case WebExceptionStatus.ConnectionClosed:
					isWrongProtocol = true;
					break;
				default:
					isWrongProtocol = innerException.Status == WebExceptionStatus.ProtocolError;
					break;
			}
			if (isWrongProtocol)
			{
				ConnectionStatus = ConnectionTestStatus.WrongProtocol;
				OrionIntegrationPlugin.Logger.LogException(ex, "An error occured while test connection to Orion Pro. Wrong protocol.");
				return;
			}
			ConnectionStatus = ConnectionTestStatus.RemotePcDisabled;
			OrionIntegrationPlugin.Logger.LogException(ex, "An error occured while test connection to Orion Pro");
		}
		catch (TimeoutException ex)
		{
			ConnectionStatus = ConnectionTestStatus.NetworkError;
			OrionIntegrationPlugin.Logger.LogException(ex, "An error occured while test connection to Orion Pro");
		}
		catch (OperationCanceledException)
		{
			// When this run's own token was cancelled, a newer run owns the status, so nothing is
			// set or logged; any other cancellation is reported as DevicesLoading.
			if (!token.IsCancellationRequested)
			{
				ConnectionStatus = ConnectionTestStatus.DevicesLoading;
			}
		}
		catch (Exception exception)
		{
			ConnectionStatus = ConnectionTestStatus.TestFailure;
			OrionIntegrationPlugin.Logger.LogException(exception, "An error occured while test connection to Orion Pro");
		}
		finally
		{
			// Listeners are notified for every outcome of a run that was not superseded, including
			// early returns after WrongAuth or WrongProtocol.
			if (!token.IsCancellationRequested)
			{
				ConnectionTestStatusChanged?.Invoke(ConnectionStatus);
				// A superseded run leaves IsCheckingConnection true because the newer run is still
				// checking.
				IsCheckingConnection = false;
			}
			if (orionService != null)
			{
				OrionApiClient clientToDispose = orionService;
				// The client is disposed on a separate long-running task with its exceptions
				// swallowed, so disposing never delays or fails this method.
				Task task = new Task(delegate
				{
					try
					{
						clientToDispose.Dispose();
					}
					catch
					{
					}
				}, TaskCreationOptions.LongRunning);
				task.Start();
			}
		}
	}
}
