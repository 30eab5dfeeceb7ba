/// <summary>
/// Runs the periodic external system synchronization as a background task. Start reads the server
/// settings once and stops early if the config reader is missing or synchronization is disabled.
/// Otherwise it builds the local server address from the port and launches RunSynchronizationAsync
/// without waiting for it. That task picks the first enabled settings entry and builds the module
/// and provider factories. It then repeats a sync pass followed by a fixed delay until Stop cancels
/// the shared token source.
/// </summary>
internal class ExternalSystemSynchronizer : global::Gardalor.IService, IExternalSystemSynchronizer
{
	private readonly global::Gardalor.ConfigProviding.SingleServerConfigModifier _singleServerConfigReader;
	private readonly ISyncStatusWriter _synchronizationStatusWriter;
	private readonly IExternalSystemStorage _externalSystemStorage;
	private readonly global::Gardalor.IMcLogger _logger = LoggerFactory.GetLogger(nameof(ExternalSystemDataSync));
	private readonly global::System.Threading.CancellationTokenSource _cancellationTokenSource = new global::System.Threading.CancellationTokenSource();

	public ExternalSystemSynchronizer(global::Gardalor.ConfigProviding.SingleServerConfigModifier singleServerConfigReader, ISyncStatusWriter synchronizationStatusNotification, IExternalSystemStorage externalSystemStorage)
	{
		_singleServerConfigReader = singleServerConfigReader;
		_synchronizationStatusWriter = synchronizationStatusNotification;
		_externalSystemStorage = externalSystemStorage;
	}

	public void Start()
	{
		if (_singleServerConfigReader == null)
		{
			_logger.LogError("Can't read server settings for settings up the synchronization");
			return;
		}

		var serverSettings = _singleServerConfigReader.TryGetServerSettings();

		if (!serverSettings.IsExternalSystemDataSynchronizationEnabled)
		{
			_logger.LogInfo("Synchronization doesn't enabled.");
			return;
		}

		var port = _singleServerConfigReader.GetServerPort();
		var serverAddress = ServerAddressBuilder.BuildAddress(port);
		var synchronizationSettingsJsonString = serverSettings.ExternalSystemDataSynchronizationSettingsJsonString;

		// The lambda captures the JSON string and address read here, so settings changed later do
		// not reach a running loop. The success log below means only that the task was launched.
		global::Gardalor.Util.TaskUtility.TaskLauncher.LaunchTask(() => RunSynchronizationAsync(synchronizationSettingsJsonString, serverAddress, _cancellationTokenSource.Token), "Exception during task execution");

		_logger.LogInfo("Synchronization started successfully.");
	}

	public void Stop()
	{
		_cancellationTokenSource.Cancel();
		_logger.LogInfo("Synchronization stopped successfully");
	}

	private async global::System.Threading.Tasks.Task RunSynchronizationAsync(string settingsJson, string serverAddress, global::System.Threading.CancellationToken cancellationToken)
	{
		try
		{
			// Only the first entry with IsEnabled set is used, and later enabled entries are
			// ignored. If no entry is enabled, the task logs and ends.
			var synchronizationSettings = global::System.Linq.Enumerable.FirstOrDefault(ExternalSystemDataSync.Settings.SynchronizationSettings.DeserializeSettings(settingsJson), settings => settings.IsEnabled);

			if (synchronizationSettings == null)
			{
				_logger.LogError("B3F3F665-B84A-42BC-B2C0-B5AFBBC1B000");
				return;
			}

			var synchronizationId = synchronizationSettings.SynchronizationId;
			var synchronizationPortion = synchronizationSettings.SynchronizationPortion;
			// The configured value is in milliseconds; for example, 30000 gives a 30-second pause
			// after each pass.
			var intervalBetweenSynchronizations = global::System.TimeSpan.FromMilliseconds(synchronizationSettings.IntervalBetweenSynchronizationsMs);
			var faceModuleFactory = new FaceModuleFactory(synchronizationSettings.ModuleSettings, serverAddress, synchronizationId);
			var externalSystemSettingsString = synchronizationSettings.GetExternalSystemSettingsString();
			var externalSystemType = synchronizationSettings.ExternalSystemType;
			// If no factory is registered for this system type, the lookup throws here, and the
			// general catch logs it and ends the task.
			var externalFaceProviderFactory = _externalSystemStorage.GetFaceProviderFactory(externalSystemType);

			using (var synchronizationWorkflow = new ExternalSystemSyncWorker(_logger, faceModuleFactory, externalFaceProviderFactory, _synchronizationStatusWriter, synchronizationPortion, synchronizationId, externalSystemSettingsString))
			{
				while (cancellationToken.IsCancellationRequested == false)
				{
					await synchronizationWorkflow.StartSyncLoopAsync(cancellationToken);
					// Cancelling during this delay throws OperationCanceledException, which the
					// empty catch treats as a normal stop. The using block disposes the worker on
					// every exit path.
					await global::System.Threading.Tasks.Task.Delay(intervalBetweenSynchronizations, cancellationToken);
				}
			}
		}
		catch (global::System.OperationCanceledException)
		{
		}
		catch (global::System.Exception exception)
		{
			_logger.LogException(exception, "{2A282DEB-270D-4B50-9A93-2674F68E8004}");
		}
	}
}
