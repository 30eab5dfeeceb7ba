/*
 * Disposable contract for exchanging text messages, with one receive call and one send call.
 */
using System;

internal interface IMessageChannel : IDisposable
{
    string ReceiveMessage();
    void SendMessage(string text);
}
