using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.Ipc;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utilities;
using Basic;
using System;

internal class RelayOutputController : DigitalOutputsBase
{
    #region - Initialize object -

    public RelayOutputController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    #endregion

    #region - Public methods -

    public override void SetOutputState(Int32 outputNumber, Int32 state)
    {
        String response;

        // The state value is appended to this URL: "closed" for state 1, "open" for any other
        // value. outputNumber is not used, so output O0 is always addressed.
        string url = $"http://{HostAddress}/asp/config.cgi?action=update&Output.O0.Active=";

        if (state == 1)
        {
            response = HttpHelper.ReadResponseText(Credentials, url + "closed");
        }
        else
        {
            response = HttpHelper.ReadResponseText(Credentials, url + "open");
        }

        // An empty or null response is only logged; the method does not throw or retry.
        if (String.IsNullOrEmpty(response))
        {
            Logger.LogError("2F25C8EF-414A-42B1-B29D-99DB72720818");
        }
    }

    #endregion
}
