/*
 * Answers the authenticated "configex" HTTP request with the caller's configuration. It fetches
 * the full single-user config from the local config storage server and falls back to the file
 * backup if that fails. It builds an XML view limited to the authorized user, formats it by the
 * request parameters and writes it as UTF-8. Any failure ends in status 500 with no body.
 */
using System;
using System.Text;
using Gardalor.Config;

[Gardalor.ClientServer.RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "configex", RequestProcessorType = typeof(ConfigExportProcessor))]
class ConfigExportProcessor : RequestProcessorBase
{
	private readonly ISingleServerConfigService _configService;

	public ConfigExportProcessor(ISingleServerConfigService configService)
	{
		_configService = configService;
	}

	public override void Process()
	{
		// Any failure is logged and answered with an error status and no body.
		try
		{
			CommonConfig config = GetFullSingleUserConfig();
			var user = config.GetAuthorizedUser(Login);
			
			// Only the exact value "true" turns on the cross-origin header, and a missing or
			// different value leaves it off.
			bool isAjax = (Params.ContainsKey("is_ajax") && Params["is_ajax"] == "true");

			var viewableConfig = ConfigCreator.CreateXmlConfig(config, user);
			var requestPart = ResponseFormatter.Parse(Params);
			var result = requestPart.GetString(viewableConfig);
			var buf = Encoding.UTF8.GetBytes(result);

			Response.ContentType = requestPart.GetResponseType();
			if (isAjax)
			{
				Response.Headers["Access-Control-Allow-Origin"] = "*";
			}
			// The length comes from the encoded bytes, not the string, because non-ASCII
			// characters take several bytes in UTF-8.
			Response.ContentLength64 = buf.Length;
			Response.OutputStream.Write(buf, 0, buf.Length);
		}
		catch (Exception ex)
		{
			ApplicationLog.LogException(ex, "ЕХК: Ошибка при получении конфигурации по http");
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

	CommonConfig GetFullSingleUserConfig()
	{
		try
		{
			var port = _configService.SingleServerConfigReader.GetServerPort();
			var connectAddress = AddressHelper.GetLocalHost(port);
			var configProvider = new Gardalor.ConfigProviding.ConfigProvider(connectAddress, Login, 60000);
			return configProvider.GetSingleUserConfig();
		}
		catch (Gardalor.ConfigProviding.ConfigStorageException ex)
		{
			LoggerProvider.LogException(ex, "Не удалось получить конфигурацию с ЕХК. Берем из бекапа.");
			var config = _configService.ConfigFilesStorage.GetSingleUserConfig(Login, string.Empty, Guid.Empty);
			return config;
		}
	}
}
