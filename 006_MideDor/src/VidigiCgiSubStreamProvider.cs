/*
 * Sends audio to a Vidigi-S camera through the Axis audio transmitter, changing only the audio
 * path so that it points at the camera's /cgi-bin directory.
 */
using Gardalor.IpDevices;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;
using MideDor.DevCon.Vidigi.Models.Vidigi_S.IO;

class VidigiCgiSubStreamProvider : AxisAudioTransmitter
{
    public VidigiCgiSubStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string AudioPath
    {
        get { return "/cgi-bin"; } // Vidigi-S
    }
}
