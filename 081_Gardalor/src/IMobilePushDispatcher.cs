/*
 * Declares a service that dispatches a batch of runnable mobile push messages.
 */
using Gardalor;
using Gardalor.MobilePush;
using System.Collections.Generic;

public interface IMobilePushDispatcher : IService
{
    void DispatchMessages(IEnumerable<MobilePushRunnableMessage> messages);
}
