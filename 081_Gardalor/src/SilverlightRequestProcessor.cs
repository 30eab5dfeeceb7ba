/*
 * Registers the "silverlight" request name, open without authentication or license, with
 * StaticFileRequestProcessor as the processor type given in the attribute.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Common;
using Gardalor.ClientServer.Requests;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.Config.ConfigEntities;
using Gardalor.Config.ConfigProviding;
using Macroscop;

[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "silverlight",
    RequestProcessorType = typeof(StaticFileRequestProcessor))]
class SilverlightRequestProcessor : RequestProcessorBase
{
    /// <summary>
    /// Hands the whole request to the base class's DoWorkCore.
    /// </summary>
    public override void ProcessRequest()
    {
        base.DoWorkCore();
    }
}
