/*
 * A disposable channel that sends and receives messages as strings.
 */
using System;

internal interface IMessageChannel : IDisposable
{
    string ReceiveMessage();
    void SendMessage(string text);
}
