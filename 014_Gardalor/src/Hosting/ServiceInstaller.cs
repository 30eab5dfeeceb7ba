using System.ServiceProcess;

/// <summary>
/// How the application stands as a Windows service: its name, the text shown for it and how it starts.
/// </summary>
public class ServiceInstaller
{
	public ServiceInstaller(string serviceName)
	{
		ServiceName = serviceName;
	}

	public string ServiceName { get; set; }

	public string DisplayName { get; set; }

	public string Description { get; set; }

	public bool DelayedAutoStart { get; set; }

	public ServiceStartMode StartType { get; set; }
}
