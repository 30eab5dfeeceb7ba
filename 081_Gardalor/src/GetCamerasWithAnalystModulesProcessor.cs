/*
 * Answers the authenticated "getcameraswithanalystmodules" request with a JSON array that pairs
 * each SecChannels entry's id with its attached analysts, read from the current single-server
 * config. Any exception while reading or serializing becomes a 500 response carrying the exception
 * message. SetResponseHeaders marks the response as UTF-8 JSON without keep-alive and allows any
 * origin and any headers.
 */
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
            // Select is lazy, so the channels are enumerated inside SerializeObject, and errors
            // there are still caught by this try block.
            var camerasWithAnalystTasks = _serverConfigReader.TryGetSingleServerConfig().Config
                .ChannelsConfig.SecChannels.Select(channel => new AnalyticsServerRequest
                {
                    CameraId = channel.Id,
                    AnalystIds = channel.AttachedAnalysts
                });
            var responseStr = JsonConvert.SerializeObject(camerasWithAnalystTasks);
            this.WriteText(HttpStatusCode.OK, "application/json", responseStr);
        }
        catch (Exception ex)
        {
            this.SendResponse(HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    protected override void SetResponseHeaders()
    {
        this.AddStandardHeaders();
        this.GetResponse().SetKeepAlive(false);
        this.GetResponse().SetContentType("application/json");
        this.GetResponse().SetContentEncoding(System.Text.Encoding.UTF8);
        this.GetResponse()
            .AddHeader("Access-Control-Allow-Origin", "*");
        this.GetResponse()
            .AddHeader("Access-Control-Allow-Headers", "*");
        this.InitAdditionalParamsForResponseNotification();
    }
}
