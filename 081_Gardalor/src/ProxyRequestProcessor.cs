/*
 * Base for request processors that relay the current request to the monitoring server's api
 * endpoint. Process reads the common config on every call and refuses with a
 * RequestProcessorException when the monitoring proxy is disabled. Otherwise it runs the async
 * proxy call synchronously and turns a false result into another RequestProcessorException.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;

abstract class ProxyRequestProcessor : RequestProcessorBase
{
    private readonly ICommonConfigReader _commonConfigReader;

    protected ProxyRequestProcessor(ICommonConfigReader commonConfigReader)
    {
        _commonConfigReader = commonConfigReader;
    }

    public override void Process()
    {
        var monitoringInfo = _commonConfigReader.GetCommonConfig().MonitoringInfo;
        if (!monitoringInfo.ProxySettings.IsProxyServerEnabled)
        {
            throw new RequestProcessorException("Proxy server for monitoring is disabled");
        }

        // The configured monitoring URL gets an "api" segment appended, and that combined address
        // becomes the single server URL passed to the proxy.
        var targetUrl = UrlHelper.CombineUrl(monitoringInfo.MonitoringUrl, new[] { "api" });
        var serverUrls = new ServerUrls(targetUrl);
        var monitoringClient = new HttpProxy(Context);
        var result = TaskLauncher.RunTaskSynchronously(async () => await monitoringClient.ProxyAsync(serverUrls));

        if (!result)
        {
            throw new RequestProcessorException("Internal error during proxy request to monitoring server");
        }
    }
}
