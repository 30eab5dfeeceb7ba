/*
 * Builds a zoom-and-focus controller on BriteVioevConPtzOrImagingBase. ConfigureCapabilities marks
 * zoom and focus as supported with no continuous move directions, and asks the CGI executor for
 * ChannelPath, which SetAutoFocus then puts into its OnePushFocus URL, so configuration must run
 * first. Zoom bodies carry only the zoom degree, and CreateClient gives the base a
 * ChannelIdController with the same connection and HTTP command sender.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Net.Sockets;
using System.Security.Authentication;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils.BetterNetRequestSending;

internal class PtzController : BriteVioevConPtzOrImagingBase
{
    protected override String PtzBodyFormat
    {
        get
        {
            return "<PTZData><zoom>{0}</zoom></PTZData>";
        }
    }

    #region .ctor
    public PtzController(ConnectionParameters conParams)
            :base(conParams)
    {

    }
    #endregion

    public override void ConfigureCapabilities()
    {
        ManualModePending = false;
        PtzCapabilities2.ZoomSupports = true;
        PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.ManualFocusSupports = true;
        PtzCapabilities2.ContiniousFocusSupports = true;
        PtzCapabilities2.AutoFocusSupports = true;

        // Set to zero, so no continuous move direction is listed alongside zoom and focus.
        PtzCapabilities2.SupportedContiniousMoveDirections = 0;

        String requestString = String.Format(ChannelUrlFormat, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams));
        ChannelPath = _cgiCommandExecutor.GetPtzChannel(requestString);
    }

    public override void SetAutoFocus()
    {
        String url = String.Format(@"/CGI/Image/Channels/{0}/OnePushFocus", 
            ChannelPath);

            var t = new CgiRequest2(ConParams, url);
            var p = new BnnrspServiceCommandLimitedRetryInfo();

            // A new retry-info object is made per call, so no retry state carries over between
            // autofocus requests.
            HttpRequestHelper.ReliableServiceCallWithLimitedRetry(
                HttpCommandSender,
                t,
                p);
    }

    protected override String BuildFocusBody(Int32 channelNumber)
    {
        String ret = String.Format(FocusBodyFormat, channelNumber);
        return ret;
    }

    protected override String _GetZoomXmlString(Int32 channelNumber, Int32 ptzTimeoutMs, Int32 zoomDegree)
    {
        // Only zoomDegree is used and channelNumber and ptzTimeoutMs are ignored; for example,
        // zoomDegree 5 gives <PTZData><zoom>5</zoom></PTZData>.
        String ret = string.Format(PtzBodyFormat, zoomDegree);

        return ret;
    }

    protected override PsiaChannelProvider CreateClient()
    {
        return new ChannelIdController(ConParams, HttpCommandSender);
    }
}
