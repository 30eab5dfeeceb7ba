using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.MessengerBotIntegration.DataTransferObject;

/// <summary>
/// The bot service's side of configuration changes (the plug-in registers <c>MessengerBotService</c> as it): connects,
/// disconnects, passes notifications on and follows the bot service settings. 078 holds another
/// <c>IConfigChangeListener</c>, so this one is named apart.
/// </summary>
internal interface IMessengerConfigChangeListener
{
    Task ConnectAsync();

    Task DisconnectAsync();

    Task HandleNotificationAsync(Notification notification);

    Task NotifyConfigChangedAsync(CommonConfig config);
}
