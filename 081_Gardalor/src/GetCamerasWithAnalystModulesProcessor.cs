using System;
using System.Linq;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Newtonsoft.Json;

[RawRequestProcessorRegInfo(
    RequestProcessorType = typeof(GetCamerasWithAnalystModulesProcessor),
    RequestName = "getcameraswithanalystmodules",
    NeedAuth = true)]
class GetCamerasWithAnalystModulesProcessor : RequestProcessorBase
{
    private readonly ISingleServerConfigReader _serverConfigReader;

    public GetCamerasWithAnalystModulesProcessor(
        ISingleServerConfigReader serverConfigReader)
    {
        _serverConfigReader = serverConfigReader;
    }

    public override void Process()
    {
        try
        {
            var camerasWithAnalystTasks = _serverConfigReader.TryGetSingleServerConfig().Config
                .ChannelsConfig.SecChannels.Select(channel => new AnalyticsServerRequest
                {
                    CameraId = channel.Id,
                    AnalystIds = channel.AttachedAnalysts
                });
            var responseStr = JsonConvert.SerializeObject(camerasWithAnalystTasks);
            this.SendResponse(HttpStatusCode.OK, responseStr, true);
        }
        catch (Exception ex)
        {
            this.SendErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    protected override void ConfigureResponseHeaders()
    {
        this.GetRawResponseInfo().SetNoCache(true);
        this.GetRawResponseInfo().SetKeepAlive(false);
        this.GetRawResponseInfo().SetContentType("application/json");
        this.GetRawResponseInfo().SetContentEncoding(System.Text.Encoding.UTF8);
        this.GetRawResponseInfo()
            .AddCustomSendingHeader("Access-Control-Allow-Origin", "*");
        this.GetRawResponseInfo()
            .AddCustomSendingHeader("Access-Control-Allow-Headers", "*");
        this.InitAdditionalParamsForResponseNotification();
    }
}
