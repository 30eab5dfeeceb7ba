/*
 * Holds six service method names as string constants, each value equal to its field name, so
 * callers can refer to them without writing string literals.
 */
namespace MessengerBotIntegration
{
  /// <summary>
  /// Константы
  /// </summary>
  internal sealed class ServiceMethodNames
  { 

    public const string SendMessage = "SendMessage";
    public const string PostFrame = "PostFrame";
    public const string PostServerInfo = "PostServerInfo";
    public const string UpdateConfig = "UpdateConfig";
    public const string PostSystemEvent = "PostSystemEvent";
    public const string DeleteSystem = "DeleteSystem";

  }
}
