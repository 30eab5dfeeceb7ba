/*
 * Carries one received log message to EventReceiver's NewMessage handlers.
 */
using System;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;

internal class NewMessageEventArgs : EventArgs
{
    public NewMessageEventArgs(LogMessage message)
    {
        Message = message;
    }

    public LogMessage Message { get; private set; }
}
