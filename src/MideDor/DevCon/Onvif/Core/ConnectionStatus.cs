// The state of a device's event subscription as 006's ONVIF events clients (OnvifClient2, EventsHelpers.cs) set it: not
// yet known, subscribed and listening, or the last attempt failed. Stands nowhere else; in
// the namespace both import, as a global name would hide the integration plug-ins' own ConnectionStatus.
namespace MideDor.DevCon.Onvif.Core
{
    public enum ConnectionStatus
    {
        Unknown,
        Connected,
        Failure,
    }
}
