// The PTZEnabled bit mask a D-Link VCA camera reports in /cgi-bin/sysinfo.cgi, as DLinkPtzController.cs reads it
// (nothing, pan, tilt, zoom); the bits are the plainest, one per axis in
// that order.
namespace MideDor.DevCon.DLink.Models.DLink_VCA_Series.Ptz
{
    [System.Flags]
    public enum DLink_VCA_PtzCapanilities
    {
        SupportsNothing = 0,
        SupportsPan = 1,
        SupportsTilt = 2,
        SupportsZoom = 4
    }
}
