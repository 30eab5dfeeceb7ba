/*
 * Wraps one pulled ONVIF notification as its deserialized message plus the value of its topic.
 * EventSubscription's receive loop builds one for each message it pulls.
 */
using ParsecPlugin.Onvif.EventsCoreService;

namespace ParsecPlugin
{
    class EventNotification
    {
        private OnvifEventMessage _message;

        public OnvifEventMessage Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        private string _topic;

        public string Topic
        {
            get
            {
                return _topic;
            }
            set
            {
                _topic = value;
            }
        }

        /// <summary>
        /// Takes the topic from the first Any node only, so an empty Any throws. Inside the receive
        /// loop, that exception ends the current subscription and a new one is made later.
        /// </summary>
        public static EventNotification CreateFromOnvifMessage(
            NotificationMessageHolderType message)
        {
            var xmlMessage = Onvif.EventsCoreService.XmlHelper.Deserialize<OnvifEventMessage>(
                message.Message
                    .OuterXml);

            return new EventNotification()
            {
                Message = xmlMessage,
                Topic = message.Topic.Any[0].Value
            };
        }
    }
}
