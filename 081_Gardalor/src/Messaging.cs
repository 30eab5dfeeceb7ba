/*
 * Declares message connections that send and receive text, and a factory that builds them over a
 * referenced-bytes holder and a memory manager, optionally for a path or a name. It also declares
 * the holder's contract for getting, setting and counting referenced bytes.
 */
using System;
using Gardalor;

internal interface IMessageConnectionFactory
{
    IMessageConnection CreateConnection(IReferencedBytesHolder bytesHolder, IBytesMemoryManager memoryManager);

    IMessageConnection CreateConnectionForPath(IReferencedBytesHolder bytesHolder, IBytesMemoryManager memoryManager, string path);

    IMessageConnection CreateConnectionForName(IReferencedBytesHolder bytesHolder, IBytesMemoryManager memoryManager, string name);
}

internal interface IMessageConnection : IDisposable
{
    bool IsOpen { get; }

    string ReceiveMessage();

    void SendMessage(string text);
}

internal interface IReferencedBytesHolder
{
    IReferencedBytes GetReferencedBytes(IBytesMemoryManager memoryManager);

    void SetReferencedBytes(IReferencedBytes referencedBytes);

    int GetReferenceCount();

    void ReleaseReference();
}
