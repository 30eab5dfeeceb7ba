using System.ServiceProcess;

/// <summary>
/// How the program stands as a Windows service: its names, description and start. ServiceHost2 takes its service
/// name from here, the -name switch renames the service, and DaemonInstallerBase installs it with these values.
/// </summary>
public class DaemonSettings
{
	public DaemonSettings(string serviceName, string displayName, string description)
	{
		ServiceName = serviceName;
		DisplayName = displayName;
		Description = description;
		StartType = ServiceStartMode.Automatic;
		StartAfterInstall = true;
	}

	public string ServiceName { get; private set; }

	public string DisplayName { get; private set; }

	public string Description { get; private set; }

	public ServiceStartMode StartType { get; set; }

	public bool StartAfterInstall { get; set; }

	public string GetServiceName()
	{
		return ServiceName;
	}

	public string GetDisplayName()
	{
		return DisplayName;
	}

	public string GetDescription()
	{
		return Description;
	}

	public ServiceStartMode GetStartType()
	{
		return StartType;
	}

	public bool GetStartAfterInstall()
	{
		return StartAfterInstall;
	}

	/// <summary>
	/// The service runs under the name given on the command line (-name).
	/// </summary>
	public void MyConfigEngine(string serviceName)
	{
		ServiceName = serviceName;
	}

	/// <summary>
	/// The named service shows that name in the service list.
	/// </summary>
	public void MyDataFacilities(string serviceName)
	{
		DisplayName = serviceName;
	}

	/// <summary>
	/// The named service's description names it too, so that two installed copies can be told apart.
	/// </summary>
	public void MyServerErrorHandle(string serviceName)
	{
		Description = Description + " (" + serviceName + ")";
	}
}
