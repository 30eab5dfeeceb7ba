using System.ServiceProcess;

/// <summary>
/// Makes the controller that runs the program as a service, and asks Windows how an installed service stands.
/// </summary>
public interface IDaemonControllerFactory
{
	IServiceController CreateServiceController(DaemonSettings settings);

	ServiceControllerStatus GetServiceStatus(string serviceName);
}
