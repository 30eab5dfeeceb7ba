using System;
using System.Text;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.XmlSerialization;

/// <summary>
/// Raw HTTP handler for the "configex" request name; it writes the serialized XML config straight
/// to the response stream.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "configex", RequestProcessorType = typeof(ConfigExRawRequestProcessor))]
internal class ConfigExRawRequestProcessor : RawRequestProcessor
{
	private readonly IConfigServiceHost _serverProvidingService;

	public ConfigExRawRequestProcessor(IConfigServiceHost a)
	{
		_serverProvidingService = a;
	}

	/// <summary>
	/// Any origin and any header are allowed, so browser clients on other hosts can read this
	/// response.
	/// </summary>
	protected override void SetCorsHeaders()
	{
		base.GetResponse().AppendHeader("Access-Control-Allow-Origin", "*");
		base.GetResponse().AppendHeader("Access-Control-Allow-Headers", "*");
	}

	public override void ProcessRequest()
	{
		// Every exception is logged and rethrown, so a failure is returned as an error to the caller
		// rather than leaving the response without a body.
		try
		{
			HttpControlNotificator.SendActionNotification("ConfigEx");
			CommonConfig singleUserConfig = GetFullSingleUserConfig();
			// If GetFullSingleUserConfig returned null after a logged failure, this call throws a
			// NullReferenceException that the outer catch logs.
			User authorizedUser = singleUserConfig.GetAuthorizedUser(base.GetAuthInfo());
			XmlConfig xmlConfig = XmlConfigPreparer.CreateXmlConfig(singleUserConfig, authorizedUser);
			ResponseFormatter contentHelper = ResponseFormatter.Create(base.GetQueryParameters(), base.HttpRequestContext.Headers, false);
			string s = contentHelper.Format(xmlConfig);
			// Content length is set from the UTF-8 byte count, not the string length; non-ASCII
			// text takes more bytes than characters.
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			base.GetResponse().SetContentType(contentHelper.ContentType);
			base.GetResponse().SetContentLength(bytes.LongLength);
			base.GetResponse().GetOutputStream().Write(bytes, 0, bytes.Length);
		}
		catch (Exception x)
		{
			ErrorReporter.LogError(x, "ЕХК: Ошибка при получении конфигурации по http");
			throw;
		}
	}

	/// <summary>
	/// Returns null when reading fails, so callers must handle a missing config.
	/// </summary>
	private CommonConfig GetFullSingleUserConfig()
	{
		CommonConfig result = null;
		try
		{
			// The backup this server holds of the store's configuration, cut for the request's user (an
			// empty server URL and no server id: the servers' addresses are left as stored).
			result = _serverProvidingService.ConfigStorageService.GetSingleUserConfig(base.GetAuthInfo(), string.Empty, Guid.Empty);
		}
		catch (Exception x)
		{
			ErrorReporter.LogError(x, "Не удалось считать конфигурацию из бекапа");
		}
		return result;
	}
}
