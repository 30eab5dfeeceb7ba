using System;
using System.ServiceProcess;

/// <summary>
/// Starts an application with the modules TModule names.
/// </summary>
public static class CameraServiceFactory
{
	public static ServiceRun RunService<TModule>(IChannelEvents application, CommandLineOptions options) where TModule : RegistrationModule, new()
	{
		return new ServiceRun(new TModule(), application, options);
	}
}

/// <summary>
/// One run of an application: every module registers its services and processors, the
/// application takes its services and is set going, and the run lasts until the application
/// terminates it, Ctrl+C is pressed or the service is stopped; then the application is released.
/// </summary>
public class ServiceRun
{
	private readonly RegistrationModule _rootModule;
	private readonly IChannelEvents _application;
	private readonly CommandLineOptions _options;
	private bool _isStopped;

	public ServiceRun(RegistrationModule rootModule, IChannelEvents application, CommandLineOptions options)
	{
		_rootModule = rootModule;
		_application = application;
		_options = options;
		Terminator = new ApplicationTerminator();
		Context = new ExecutionContext(options);
		Services = new ServiceRegistry2();
		Processors = new ProcessorRegistry();
		Modules = new ModuleRegistry(Context);
	}

	public ExecutionContext Context { get; private set; }

	public ModuleRegistry Modules { get; private set; }

	public ServiceRegistry2 Services { get; private set; }

	public ProcessorRegistry Processors { get; private set; }

	public ApplicationTerminator Terminator { get; private set; }

	public void Run()
	{
		if (_options.IsConsole)
		{
			ConsoleCancelEventHandler onCancel = (sender, e) =>
			{
				e.Cancel = true;
				Terminator.Terminate(0, "Ctrl+C");
			};
			Console.CancelKeyPress += onCancel;
			try
			{
				Start();
				Console.WriteLine("Running; press Ctrl+C to stop.");
				Terminator.WaitForTermination(-1);
				Console.WriteLine("Stopping: " + Terminator.Message);
				Stop();
			}
			finally
			{
				Console.CancelKeyPress -= onCancel;
			}
			Environment.ExitCode = Terminator.ExitCode;
		}
		else
		{
			ServiceBase.Run(new HostedService(this));
		}
	}

	/// <summary>Registers the modules, then constructs the application and sets it going.</summary>
	public void Start()
	{
		Services.RegisterInstance(Context);
		Services.RegisterInstance(_options);
		Services.RegisterInstance(Processors);
		Services.RegisterInstance(Terminator);
		Modules.Add(_rootModule);
		foreach (var module in Modules.Modules)
		{
			module.RegisterServices(Services, Context);
			module.RegisterProcessors(Processors, Context);
		}
		Console.WriteLine("Modules registered: " + Modules.Modules.Count + ", processors: " + Processors.ProcessorTypes.Count);
		_application.Construct(Services);
		_application.Run(Terminator);
	}

	/// <summary>Releases the application once, however many times the run is stopped.</summary>
	public void Stop()
	{
		lock (Terminator)
		{
			if (_isStopped)
				return;
			_isStopped = true;
		}
		var beforeRelease = Terminator.BeforeRelease;
		if (beforeRelease != null)
			beforeRelease(Terminator.ExitCode);
		_application.Release();
	}

	private sealed class HostedService : ServiceBase
	{
		private readonly ServiceRun _run;

		public HostedService(ServiceRun run)
		{
			_run = run;
			var wrapper = run._application as ServiceWrapper;
			if (wrapper != null && wrapper.ServiceInstaller != null)
				ServiceName = wrapper.ServiceInstaller.ServiceName;
		}

		protected override void OnStart(string[] args)
		{
			_run.Start();
			// An application that terminates its own run stops the service.
			System.Threading.ThreadPool.RegisterWaitForSingleObject(_run.Terminator.Handle, (state, timedOut) => Stop(), null, -1, true);
		}

		protected override void OnStop()
		{
			_run.Terminator.Terminate(0, "service stopped");
			_run.Stop();
		}
	}
}
