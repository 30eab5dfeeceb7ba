/*
 * Forwards the request's push messages to the mobile push service. Every message's SendType is
 * first reset to Any. When no service was injected, the request is silently ignored.
 */
using System.Linq;
using Gardalor.MobilePush;
using Common;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfoAttribute(NeedAuth = true,
        NeedConfig = true,
        NeedLicense = true,
        NeedSameVersion = false)]
    public class MobilePushRequestProcessor : RequestProcessor<MobilePushRequest>
    {
        private readonly Gardalor.MobilePush.IMobilePushService _mobilePush;

        public MobilePushRequestProcessor(Gardalor.MobilePush.IMobilePushService mobilePush)
        {
            _mobilePush = mobilePush;
        }

        protected override void ProcessRequestInternal(MobilePushRequest request)
        {
            if (_mobilePush == null) 
                return;

            // Overwrites whatever send type the client chose, before the messages are copied into
            // a list.
            foreach (var message in request.MessagesToSend)
                message.SendType = MobilePushSendType.Any;

            _mobilePush.SendMessage(request.MessagesToSend.ToList());
        }
    }
}
