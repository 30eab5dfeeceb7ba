/*
 * Sends a batch of mobile push messages in one synchronous call.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

public interface IMobilePushSender : IService
{
    void SendMobilePushMessages(IEnumerable<MobilePushRunnableMessage> messages);
}
