/*
 * Holds the ONVIF port, user name and password that a settings view edits, and tests a connection
 * with them on command. A test builds a server config from the view connection's address and the
 * current values. It then awaits an access-point query and turns the outcome, success or a caught
 * exception, into a status. On success the fetched object is sent through NotifyInfoCommandCreator
 * first; then the status is stored and NotifyTestConnectionStatus reports whether it succeeded.
 * IsCheckingOnvifConnection stays true while a test runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Validators;
using ParsecPlugin.Settings.GeneralSettings;
using RelayCommand = GUISDK.Controls.RelayCommand;
using ServiceConfig = ParsecPlugin.Onvif.OnvifServerSettings;
using IInfoCommandCreator = ParsecPlugin.AccessPointList;
using OnvifInfoCommandCreatorFactory = ParsecPlugin.AccessPointsApi;

class GeneralSettingsViewModel_OnvifConnection: BaseViewModel{

	private readonly IOnvifConnection _viewConnection;
	private readonly ICommand _testConnectionCmd;
	public GeneralSettingsViewModel_OnvifConnection(int onvifPort, string onvifUserName, string onvifPassword, IOnvifConnection viewConnection){
		// The command ignores its parameter and starts an async void test, so Execute returns at
		// the test's first await.
		_testConnectionCmd = new RelayCommand(a => TestOnvifConnection());
		OnvifPort = onvifPort;
		OnvifUserName = onvifUserName;
		OnvifPassword = onvifPassword;
		// The connection's Address is read each time a test runs, not copied here.
		_viewConnection = viewConnection;
	}

	/// <summary>
	/// Field initializers run before the constructor body, so the validator exists when the
	/// constructor assigns OnvifPort.
	/// </summary>
	private readonly PortValidator _onvifPortValidator = new PortValidator();
	public event Action<IInfoCommandCreator> NotifyInfoCommandCreator;
	public event Action<bool> NotifyTestConnectionStatus;

	public ICommand TestOnvifConnectionCommand{
		get { return _testConnectionCmd; }
	}

	public int OnvifPort{
		get{ return NotifyPropertyGet(() => OnvifPort); }
		set{
			NotifyPropertySet(() => OnvifPort, value);
			// Every assigned port, including the one set in the constructor, is passed to the
			// validator.
			_onvifPortValidator.UpdateValidationObject(value);
		}
	}


	public string OnvifUserName{
		get{ return NotifyPropertyGet(() => OnvifUserName); }
		set{ NotifyPropertySet(() => OnvifUserName, value); }
	}


	public string OnvifPassword{
		get{ return NotifyPropertyGet(() => OnvifPassword); }
		set{ NotifyPropertySet(() => OnvifPassword, value); }
	}

	public OnvifConnectionTestStatus OnvifConnectionTestStatus{
		get{ return NotifyPropertyGet(() => OnvifConnectionTestStatus); }
		private set{ NotifyPropertySet(() => OnvifConnectionTestStatus, value); }
	}

	public bool IsCheckingOnvifConnection{
		get{ return NotifyPropertyGet(() => IsCheckingOnvifConnection); }
		set{ NotifyPropertySet(() => IsCheckingOnvifConnection, value); }
	}

	public ValidationStatus OnvifPortValidationStatus{
		get{ return NotifyPropertyGet(() => OnvifPortValidationStatus); }
		set{ NotifyPropertySet(() => OnvifPortValidationStatus, value); }
	}

	private async void TestOnvifConnection(){
		IsCheckingOnvifConnection = true;
		try{
			var srvConfig = GetCurrentServiceConfig();
			var testResultStatus = await TestOnvifConnectionInternalAsync(srvConfig);
			EmitTestResult(testResultStatus);
		}
		finally{
			// Cleared in finally so the busy flag resets even if building the config or raising
			// the events throws.
			IsCheckingOnvifConnection = false;
		}
	}

	private ServiceConfig GetCurrentServiceConfig(){
		var res = new ServiceConfig(){
			Address = _viewConnection.Address,
			Port = OnvifPort,
			UserName = OnvifUserName,
			UserPassword = OnvifPassword
		};
		return res;
	}



	private async Task<OnvifConnectionTestStatus> TestOnvifConnectionInternalAsync(ServiceConfig config){
		try{
			var infoCommandCreatorFactory = new OnvifInfoCommandCreatorFactory(config);
			var infoCommandCreator = await infoCommandCreatorFactory.GetAccessPointsAsync();
			// Subscribers receive the fetched object before the test status event fires.
			EmitInfoCommandCreator(infoCommandCreator);
			return OnvifConnectionTestStatus.TestSuccessful;
		}
		catch(EndpointNotFoundException ex){
			ParsecPlugin.ParsecLogger.LogException(ex, $"Onvif - Endpoint error while testing connection");
			return OnvifConnectionTestStatus.NetworkError;
		}
		catch(FaultException ex){
			// Fault messages are matched by substring and the user check runs first, so a message
			// containing both phrases yields WrongUserName.
			if(ex.Message.ContainsInvariantIgnoreCase("No such user")){
				ParsecPlugin.ParsecLogger.LogException(ex, "No such user");
				return OnvifConnectionTestStatus.WrongUserName;
			}
			if(ex.Message.ContainsInvariantIgnoreCase("Password incorrect")){
				ParsecPlugin.ParsecLogger.LogException(ex, "Password incorrect");
				return OnvifConnectionTestStatus.WrongPassword;
			}
			ParsecPlugin.ParsecLogger.LogException(ex, $"Onvif - Unknown error while testing connection");
			return OnvifConnectionTestStatus.UnknownError;
		}
		catch(TaskCanceledException){
			// A cancelled task is reported as Timeout and is not logged.
			return OnvifConnectionTestStatus.Timeout;
		}
		catch(Exception ex){
			ParsecPlugin.ParsecLogger.LogException(ex, $"Onvif - Unknown error while testing connection");
			return OnvifConnectionTestStatus.UnknownError;
		}
	}

	private void EmitInfoCommandCreator(IInfoCommandCreator infoCommandCreator){
		NotifyInfoCommandCreator?.Invoke(infoCommandCreator);
	}

	private void EmitTestResult(OnvifConnectionTestStatus status){
		OnvifConnectionTestStatus = status;
		// Only TestSuccessful counts as success; every error status reports false.
		var success = OnvifConnectionTestStatus == OnvifConnectionTestStatus.TestSuccessful;
		NotifyTestConnectionStatus?.Invoke(success);
	}

}
