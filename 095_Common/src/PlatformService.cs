/*
 * Platform service type that joins the generic service, service host and platform service
 * interfaces in one class.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

internal class PlatformService : Gardalor.IService, IServiceHost, Gardalor.PlaceToRun.PlatformService.IPlatformService
{
    public void ProcessRequest(ServiceRequest request)
    {
    }
}
