using System;
using System.Text;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using Gardalor.ConfigProviding;

[RawRequestProcessorRegInfo(RequestName = "configex", NeedAuth = true,
    RequestProcessorType = typeof(ConfigExportRequestProcessor))]
internal class ConfigExportRequestProcessor : RawRequestProcessorBase
{
    private readonly IConfigServiceHost _serviceLocator;
    public ConfigExportRequestProcessor(IConfigServiceHost serviceLocator)
    {
        _serviceLocator = serviceLocator;
    }

    public override void Process()
    {
        try
        {
            CommonConfig currentConfig = GetFullSingleUserConfig();
            User user = currentConfig.GetAuthorizedUser(AuthInfo);
            var isAjax = QueryParams.ContainsKey("is_ajax") && QueryParams["is_ajax"] == "true";

            XmlConfig wpfConfig = XmlConfigFactory.CreateXmlConfig(currentConfig, user);
            var serializer = ResponseFormatter.Create(QueryParams);
            var configStr = serializer.Serialize(wpfConfig);
            var configBytes = Encoding.UTF8.GetBytes(configStr);
            Response.ContentType = serializer.ContentType();
            if (isAjax)
            {
                Response.Headers["Access-Control-Allow-Origin"] = "*";
            }

            Response.ContentLength64 = configBytes.Length;
            Response.OutputStream.Write(configBytes, 0, configBytes.Length);
        }
        catch (Exception ex)
        {
            // The failure is answered with an error status rather than an empty success.
            ErrorLogger.LogException(ex, "ЕХК: Ошибка при получении конфигурации по http");
            try
            {
                Response.StatusCode = 500;
            }
            catch (InvalidOperationException)
            {
                // Headers were already sent; the status can no longer be changed.
            }
        }
    }

    private CommonConfig GetFullSingleUserConfig()
    {
        CommonConfig currentConfig = null;
        try
        {
            currentConfig = _serviceLocator.ConfigWriter.GetSingleUserConfig(AuthInfo, String.Empty, Guid.Empty);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Не удалось считать конфигурацию из бекапа");
        }

        return currentConfig;
    }
}
