/*
 * Creates service controllers from daemon settings and reads a Windows service's status by name.
 * Any failure while querying, such as an unknown service name, is rethrown as
 * DaemonNotFoundException with the original kept as the inner exception.
 */
using System.ServiceProcess;
using Gardalor.PlatformDependent.Daemon.Exceptions;

internal class DaemonControllerFactory : IDaemonControllerFactory
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
    public IServiceController CreateServiceController(DaemonSettings settings)
    {
        return new ServiceHost2(settings);
    }

    public ServiceControllerStatus GetServiceStatus(string serviceName)
    {
        try
        {
            using (var controller = new ServiceController {ServiceName = serviceName})
            {
                return controller.Status;
            }
        }
        catch (System.Exception exception)
        {
            throw new DaemonNotFoundException(string.Empty, exception);
        }
    }
}
