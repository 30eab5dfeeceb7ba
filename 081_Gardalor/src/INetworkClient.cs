/*
 * Declares byte-level send and receive, a pending count, and a flush.
 */
using Gardalor;

internal interface INetworkClient
{
    IReferencedBytes ReceiveBytes(IBytesMemoryManager memoryManager);

    void SendBytes(IReferencedBytes bytes);

    int GetPendingCount();

    void Flush();
}
