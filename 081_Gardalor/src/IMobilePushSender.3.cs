/*
 * A service that sends a batch of runnable push messages.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

public interface IMobilePushSender : IService
{
    void PushMessages(IEnumerable<MobilePushRunnableMessage> runnableMessages);
}
