/*
 * Pairs a byte-array callback with an integer id, both set by the constructor.
 */
using System;

public class CallbackRegistration
{
    public Action<byte[]> Callback;
    public int Id;
    public CallbackRegistration(Action<byte[]> callback, int id)
    {
        Callback = callback;
        Id = id;
    }
}
