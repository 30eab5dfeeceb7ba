/// <summary>
/// What the push sender (MessageSender) asks of the server: IHttpApiServerInfoProvider's answers (this server and the
/// others of the system, whether a device's user may get notifications, whether the licence is valid), and the
/// credentials it passes stored notifications on with.
/// </summary>
public interface IMessageHolder : IHttpApiServerInfoProvider
{
    string GetPasswordToMobilePushServer();
}
