using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Collections.ObjectModel;

/// <summary>
/// Lets code attach an OnvifAuthenticator's WS-Security behavior to a WCF endpoint in one call; the
/// authenticator decides whether anything is added.
/// </summary>
static class ServiceEndpointExtensions
{
    public static Collection<IEndpointBehavior> GetBehaviors(this ServiceEndpoint b)
    {
        return b.Behaviors;
    }

    public static void AddBehaviour(this ServiceEndpoint b, OnvifAuthenticator c)
    {
        Collection<IEndpointBehavior> behaviors = b.GetBehaviors();
        c.AddWsSecurityBehavior(behaviors);
    }
}
