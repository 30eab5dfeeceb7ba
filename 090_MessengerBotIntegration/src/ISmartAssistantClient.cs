/*
 * Declares a client that starts, disconnects, sends typed command data for a method, and sends
 * server responses, all asynchronously.
 */
using System.Threading.Tasks;
using Gardalor;
using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.Types;

public interface ISmartAssistantClient : IService
{
    Task StartAsync();
    Task DisconnectAsync();
    Task SendCommandAsync<T>(SmartAssistantMethod method, T data);
    Task SendServerResponseAsync(ServerResponse serverResponse);
}
