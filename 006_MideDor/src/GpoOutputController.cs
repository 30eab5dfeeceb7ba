/*
 * Switches a device output by sending an HTTP GET to vb.htm with setgpo=1 or setgpo=0, and logs an
 * error when the reply is empty.
 */
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using System;

internal class GpoOutputController : DigitalOutputsControllerBase
{
    #region - Initialize object -

    public GpoOutputController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    #endregion

    #region - Public methods -

    public override void SetOutput(Int32 outputNumber, Int32 state)
    {
        String response;
        string url = $"http://{Address}/vb.htm?";
        // outputNumber is not used; state 1 sends setgpo=1 and any other value, such as 0 or 2,
        // sends setgpo=0.
        if (state == 1)
        {
            response = HttpDeviceHelper.GetTextWithOptions(Credential, url + "setgpo=1");
        }
        else
        {
            response = HttpDeviceHelper.GetTextWithOptions(Credential, url + "setgpo=0");
        }
        // A null or empty reply is only logged, so the caller gets no exception or result.
        if (String.IsNullOrEmpty(response))
        {
            ErrorLogger.LogError("9F5B7665-F5BD-44FC-907D-5BDA99486B78");
        }
    }

    #endregion
}
