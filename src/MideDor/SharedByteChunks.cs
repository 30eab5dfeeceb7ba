/*
 * Holds a list of byte chunks together with a lock object that callers can use to synchronize
 * access to it.
 */
using System.Collections.Generic;

namespace MideDor;

public class SharedByteChunks
{
    public List<byte[]> Chunks;

    public object SyncRoot;

    public SharedByteChunks(List<byte[]> chunks)
    {
        Chunks = chunks;
        SyncRoot = new object();
    }
}
