/*
 * Drives a device output through config.cgi, setting Output.O0.Active with an HTTP GET and logging
 * an error if no reply text comes back.
 */
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using System;

internal class RelayOutputController : DigitalOutputsControllerBase
{
    #region - Initialize object -

    public RelayOutputController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    #endregion

    #region - Public methods -

    public override void SetOutput(Int32 outputNumber, Int32 state)
    {
        String response;

        // The output is always O0, whatever outputNumber is passed.
        string url = $"http://{Address}/asp/config.cgi?action=update&Output.O0.Active=";

        // State 1 maps to "closed"; 0 and any other value map to "open".
        if (state == 1)
        {
            response = HttpDeviceHelper.GetTextWithOptions(Credential, url + "closed");
        }
        else
        {
            response = HttpDeviceHelper.GetTextWithOptions(Credential, url + "open");
        }

        // A null or empty reply is only logged; no exception reaches the caller.
        if (String.IsNullOrEmpty(response))
        {
            ErrorLogger.LogError("2F25C8EF-414A-42B1-B29D-99DB72720818");
        }
    }

    #endregion
}
