/*
 * Drives a Vidigi-S camera's output ports with the Axis controller, pointing both CGI paths at
 * /cgi-bin.
 */
using Gardalor.IpDevices;
using MideDor.DevCon;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam;
using MideDor.DevCon.Vidigi.Models.Vidigi_S.IO;

class VidigiControlStreamProvider : AxisIoPortOutputsController
{
    public VidigiControlStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// Returns the index unchanged, so index 1 addresses DI1/DO1 with no offset added.
    /// </summary>
    protected override int ToOneBasedIndex(int portIndex)
    {
        return portIndex; // VidigiSSeries: 1 -> DI1/DO1, 2 -> DI2/DO2
    }

    protected override string OperatorPath
    {
        get { return "/cgi-bin"; } // Vidigi-S
    }

    protected override string PortCgiPath
    {
        get { return "/cgi-bin"; } // Vidigi-S
    }
}
