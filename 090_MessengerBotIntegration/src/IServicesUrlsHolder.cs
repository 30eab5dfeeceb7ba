/// <summary>
/// The address of the bot service the hub client connects to (MessengerBotService3; MessengerBotService2 holds it).
/// </summary>
internal interface IServicesUrlsHolder : Gardalor.IService
{
    string GetBotUrl();
}
