namespace MessengerBotIntegration
{
    /// <summary>
    /// The base of the holder of the bot and smart assistant services' addresses (<see cref="MessengerBotService2"/>).
    /// </summary>
    internal abstract class MessengerBotServiceBase
    {
    }
}
