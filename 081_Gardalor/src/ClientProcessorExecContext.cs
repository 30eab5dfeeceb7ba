using System;
using Gardalor.ClientServer.Messenger;

/// <summary>
/// What a client program gives the commands the server sends it (ClientSideProcessor.ExecuteInternal): its messenger.
/// The client program hands it in; it is not part of this source.
/// </summary>
public interface ClientProcessorExecContext
{
    void ConfirmMessageInMessenger(Guid messageId, Guid receiverId);

    void AddNewMessageToMessenger(Message message);
}
