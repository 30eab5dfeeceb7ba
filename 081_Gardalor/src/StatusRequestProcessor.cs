/*
 * Answers the unauthenticated "status" request with an HTML info page showing the server name,
 * gateway locator state, start time and host version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Localization;

[RawRequestProcessorRegInfo(RequestName = "status", RequestProcessorType = typeof(StatusRequestProcessor), NeedAuth = false)]
class StatusRequestProcessor : RequestProcessorBase
{
    public override void ProcessRequest()
    {
        var response = Strings.ServerLib.HtmlServerInfoResponse;
        var response_name = Strings.ServerLib.HtmlServerNotConfigured;
        var config = ServerContext.Config;
        // Without a loaded config, the not-configured text stands in for the name. Either way the
        // name is HTML-encoded before it is inserted.
        if (config != null)
            response_name = config.Name;
        // The state is shown by its enum description, and the start time is converted to local
        // time.
        response = String.Format(response, WebUtility.HtmlEncode(response_name), EnumHelper.GetDescription(GatewayLocatorFactory.GetState()), GatewayLocatorFactory.GetStartTime().ToLocalTime(), HostInfoProvider.GetInstance().GetVersion());
        WriteResponse(response);
    }
}
