using System;

/// <summary>
/// Runs an application as the service its installer describes: Started is raised once the
/// application has been set going, Stopped once it has let go of everything.
/// </summary>
public class ServiceWrapper : IChannelEvents
{
	private readonly IChannelEvents _application;

	public ServiceWrapper(IChannelEvents application, ServiceInstaller serviceInstaller)
	{
		_application = application;
		ServiceInstaller = serviceInstaller;
	}

	public event EventHandler Started;

	public event EventHandler Stopped;

	public ServiceInstaller ServiceInstaller { get; private set; }

	public void Construct(IServiceLocator serviceLocator)
	{
		_application.Construct(serviceLocator);
	}

	public void Run(ApplicationTerminator appTerminator)
	{
		_application.Run(appTerminator);
		var started = Started;
		if (started != null)
			started(this, EventArgs.Empty);
	}

	public void Release()
	{
		_application.Release();
		var stopped = Stopped;
		if (stopped != null)
			stopped(this, EventArgs.Empty);
	}
}
