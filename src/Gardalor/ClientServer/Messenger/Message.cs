using System;

namespace Gardalor.ClientServer.Messenger
{
    /// <summary>
    /// A messenger message a client's messenger shows (SendMessageCommandProcessor carries it to the client); its
    /// content is the messenger's, whose server side (078 SendMessageRequestProcessor) is not built.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class Message
    {
        /// <summary>The clients the message goes to (SendMessageRequestProcessor sends it to each by its Id).</summary>
        public System.Collections.Generic.List<MessageRecipient> Recipients { get; set; } = new System.Collections.Generic.List<MessageRecipient>();
    }

    /// <summary>A recipient of a messenger message: the client (its monitor's id) it is delivered to.</summary>
    [Serializable]
    [GardalorSerializable]
    public class MessageRecipient
    {
        public Guid Id { get; set; }
    }
}
