/*
 * Exception that carries only a caller-supplied message.
 */
using System;

class WebSocketFailure : Exception
{
    public WebSocketFailure(string e) : base(e)
    {
    }
}
