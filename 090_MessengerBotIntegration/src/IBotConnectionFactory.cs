/*
 * Declares a service that opens a messenger connection at an address through a connector and
 * returns a request sender.
 */
using Gardalor;

internal interface IBotConnectionFactory : IService
{
    IMessengerRequestSender OpenConnection(string address, IMessengerBotConnector connector);
}
