/*
 * Handles the authenticated "connecttosmartassistant" raw request. It hands the smart assistant
 * client's StartAsync to TaskLauncher.LaunchTask and then answers OK with an empty body. An
 * exception while launching or finishing is logged and answered with 500.
 */
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MobilePush;
using Gardalor.Util.TaskUtility;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Newtonsoft.Json;

[RawRequestProcessorRegInfo(RequestName = "connecttosmartassistant", NeedLicense = false, NeedAuth = true, RequestProcessorType = typeof(ConnectToSmartAssistantRequestProcessor))]
internal class ConnectToSmartAssistantRequestProcessor : RawRequestProcessor
{
	private readonly ISmartAssistantClient _smartAssistantConnection;

	public ConnectToSmartAssistantRequestProcessor(ISmartAssistantClient smartAssistantConnection)
	{
		_smartAssistantConnection = smartAssistantConnection;
	}

	public override void Process()
	{
		try
		{
			TaskLauncher.LaunchTask(_smartAssistantConnection.StartAsync, "Exception during task execution");

			// OK here means only that LaunchTask returned without throwing, not that StartAsync
			// has succeeded.
			Finish(HttpStatusCode.OK, string.Empty, true);
		}
		catch (System.Exception ex)
		{
			LoggerFactory.LogError(ex, "Ошибка при запросе connect to smart assistant");
			Finish(HttpStatusCode.InternalServerError, "Ошибка при запросе connect to smart assistant", true);
		}
	}
}
