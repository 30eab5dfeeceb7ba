/*
 * Internal contract for sending a single MessengerRequest asynchronously.
 */
using Gardalor.MessengerBotIntegration.DataTransferObject;
using System.Threading.Tasks;

internal interface IMessengerRequestSender
{
    Task SendMessengerRequestAsync(MessengerRequest messengerRequest);
}
