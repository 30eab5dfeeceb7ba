/*
 * Handles the authenticated update_server request. It checks the file name and target port from
 * the query, then asks ServerUpdater to update the server at serverIp with that file under the
 * caller's user name. The result is reported as an HTTP status code and written to an in-memory
 * log named Upgrade, and on success the application exits with code 0.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "update_server", RequestProcessorType = typeof(UpdateServerProcessor))]
internal class UpdateServerProcessor : RequestProcessorBase {
    private string _fileName;
    private readonly ServerUpdater _serverUpdater;

    public UpdateServerProcessor(PlatformServicesProvider servicesProvider) {
        _serverUpdater = new ServerUpdater(servicesProvider);
    }

    public override void ProcessRequest() {
        LoggerFactory.InitializeNewLogFromMemory("Upgrade", "[%date]%n%message%n%n");
        IMcLogger logger = LoggerFactory.GetLogger("Upgrade");
        _fileName = GetContext().GetRequest().GetQueryParams()["filename"];
        // Rejects empty names, backslashes, slashes, question marks, commas, percent signs and
        // names starting with a dot. The empty check comes first, so Substring never runs on an
        // empty string.
        if (string.IsNullOrEmpty(_fileName)
            || _fileName.Contains("\\") || _fileName.Contains("?")
            || _fileName.Contains("/") || _fileName.Contains(",")
            || _fileName.Contains("%") || _fileName.Substring(0,1) == ".") {
            logger.LogError("Недопустимые символы в имени загружаемого файла");
            GetContext().GetResponse().SetStatusCode(400);
            return;
        }
        int serverPort;
        // A missing or non-numeric serverPort gets status 400; serverIp is used as given.
        if (!int.TryParse(GetContext().GetRequest().GetQueryParams()["serverPort"], out serverPort)) {
            GetContext().GetResponse().SetStatusCode(400);
            return;
        }
        ServerInfo2 serverInfo = new ServerInfo2 {Address = GetContext().GetRequest().GetQueryParams()["serverIp"],
            Port = serverPort};
        serverInfo.GetAuthInfo().UserName = GetAuthInfo().UserName;
        try {
            _serverUpdater.UpdateServer(serverInfo, _fileName);
            GetContext().GetResponse().SetStatusCode(200);
            ApplicationHost.Exit(0);
        }
        catch (Exception ex) {
            logger.LogException(ex, "Не удалось обновить приложение.\r\n");
            GetContext().GetResponse().SetStatusCode(500);
        }
    }
}
