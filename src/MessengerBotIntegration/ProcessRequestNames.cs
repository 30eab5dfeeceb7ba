/*
 * Holds the request name "ProcessRequest" as one shared string constant.
 */
namespace MessengerBotIntegration
{
	/// <summary>
	/// Константы
	/// </summary>
	internal sealed class ProcessRequestNames
	{ 

	public const string ProcessRequest = "ProcessRequest";
	}
}
