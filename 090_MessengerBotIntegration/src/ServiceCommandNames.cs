/// <summary>
/// Defines the six service command names as string constants; GetAll builds a new array of all six
/// on each call, so a caller that changes the returned array does not affect later calls or the
/// constants.
/// </summary>
internal sealed class ServiceCommandNames
{
    public const string SendMessageCommand = "SendMessage";
    public const string PostFrameCommand = "PostFrame";
    public const string PostServerInfoCommand = "PostServerInfo";
    public const string UpdateConfigCommand = "UpdateConfig";
    public const string PostSystemEventCommand = "PostSystemEvent";
    public const string DeleteSystemCommand = "DeleteSystem";

    /// <summary>
    /// Every command name above (MessengerBotPlugin registers them all).
    /// </summary>
    public static string[] GetAll()
    {
        return new[] { SendMessageCommand, PostFrameCommand, PostServerInfoCommand, UpdateConfigCommand, PostSystemEventCommand, DeleteSystemCommand };
    }
}
