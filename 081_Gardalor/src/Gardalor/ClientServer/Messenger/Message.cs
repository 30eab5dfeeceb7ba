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
    }
}
