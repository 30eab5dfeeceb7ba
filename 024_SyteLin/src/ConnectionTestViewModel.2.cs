/*
 * Backs a WPF view that checks whether the RusGuard server described by a copy of the settings can
 * be reached. The command calls TestConnection, which sets IsCheckingConnection, starts the
 * asynchronous test and attaches a continuation. The continuation clears the flag and stores the
 * status the test returned. Both properties notify bound views through PropertyChanged, and only
 * when their value actually changes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using MiteNo;

internal class ConnectionTestViewModel: INotifyPropertyChanged
{
	private readonly RusGuardGeneralSettings currentSettings;

	private readonly IMcLogger logger;

	private bool isCheckingConnection;

	private ConnectionStatus connectionStatus;

	private ICommand testConnectionCommand;

	public ICommand TestConnectionCommand
	{
		get
		{
			return this.testConnectionCommand;
		}
		private set
		{
			this.testConnectionCommand = value;
		}
	}

	public RusGuardGeneralSettings CurrentSettings
	{
		get
		{
			return this.currentSettings;
		}
	}

	public bool IsCheckingConnection
	{
		get
		{
			return this.isCheckingConnection;
		}
		private set
		{
			if (value == this.isCheckingConnection)
			{
				return;
			}
			this.isCheckingConnection = value;
			this.OnPropertyChanged("IsCheckingConnection");
		}
	}

	public ConnectionStatus ConnectionStatus
	{
		get
		{
			return this.connectionStatus;
		}
		private set
		{
			if (value == this.connectionStatus)
			{
				return;
			}
			this.connectionStatus = value;
			this.OnPropertyChanged("ConnectionStatus");
		}
	}

	/// <summary>
	/// The parameterless constructor only wires up the command; the public constructor chains to
	/// it, so every instance gets one.
	/// </summary>
	private ConnectionTestViewModel()
	{
		this.TestConnectionCommand = new RelayCommand(new Action<object>(this.TestConnection));
	}

	public ConnectionTestViewModel(RusGuardGeneralSettings settings, IMcLogger logger) : this()
	{
		// Works on a copy, so edits made through CurrentSettings do not change the object the
		// caller passed in.
		this.currentSettings = settings.Clone();
		this.logger = logger;
	}

	private void TestConnection(object parameter)
	{
		this.IsCheckingConnection = true;
		RusGuardClient.TestConnectionAsync(this.currentSettings, this.logger).ContinueWith(new Action<Task<ConnectionStatus>>(this.OnTestConnectionCompleted));
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected virtual void OnPropertyChanged(string propertyName)
	{
		PropertyChangedEventHandler handler = this.PropertyChanged;
		if (handler != null)
		{
			handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Runs as the continuation of the test task; task.Result is the ConnectionStatus the test
	/// produced.
	/// </summary>
	private void OnTestConnectionCompleted(Task<ConnectionStatus> task)
	{
		this.IsCheckingConnection = false;
		this.ConnectionStatus = task.Result;
	}
}
