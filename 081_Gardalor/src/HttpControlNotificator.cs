/// <summary>
/// Tells of the actions clients take over HTTP (through the gateway): each is written to the "HttpControl" log.
/// </summary>
public static class HttpControlNotificator
{
	public static void SendActionNotification(string action)
	{
		LoggerFactory.GetLogger("HttpControl").LogDebug("HTTP action: " + action);
	}
}
