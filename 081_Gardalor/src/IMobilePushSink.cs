/*
 * Service contract that accepts a batch of mobile push messages in one call.
 */
using System.Collections.Generic;
using Gardalor.MobilePush;

public interface IMobilePushSink : Gardalor.IService
{
    void PushMessages(IEnumerable<MobilePushRunnableMessage> messages);
}
