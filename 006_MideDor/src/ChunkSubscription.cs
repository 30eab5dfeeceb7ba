/*
 * Holds a callback that receives ByteDataChunk values, together with a one-byte tag, as public
 * settable fields.
 */
using System;
using Basic.Data;

public class ChunkSubscription
{
    public Action<ByteDataChunk> Handler;
    public byte SubscriptionTag;

    public ChunkSubscription(Action<ByteDataChunk> handler, byte subscriptionTag)
    {
        Handler = handler;
        SubscriptionTag = subscriptionTag;
    }
}
