/*
 * Takes any enumerable sequence of MobilePushRunnableMessage values in a single Send call that
 * returns nothing.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

public interface IMobilePushSender : IService
{
    void Send(IEnumerable<MobilePushRunnableMessage> messages);
}
