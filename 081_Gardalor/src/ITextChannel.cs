/*
 * Declares a disposable string channel with an open flag, a receive method and a send method.
 */
using System;

internal interface ITextChannel : IDisposable
{
    bool IsOpen { get; }

    string ReceiveMessage();

    void SendMessage(string text);
}
