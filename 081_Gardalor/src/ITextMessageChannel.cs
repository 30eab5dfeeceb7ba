/*
 * A disposable channel that sends and receives text messages and reports whether it is connected.
 */
using System;

internal interface ITextMessageChannel : IDisposable
{
  bool IsConnected { get; }

  string ReceiveMessage();

  void SendMessage(string text);
}
