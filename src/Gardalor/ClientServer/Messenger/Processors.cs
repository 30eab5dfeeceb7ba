/*
 * Two serializable client-side processors forward their properties to the
 * ClientProcessorExecContext they run in: one confirms a messenger message by message id and
 * receiver id, and the other adds a new Message. Both declare HasResponse as true.
 */
using System;

using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace Gardalor.ClientServer.Messenger
{
    [Serializable]
    [GardalorSerializable]
    public class ConfirmMessageCommandProcessor : ClientSideProcessor
    {
        public Guid MessageId { get; set; }
        public Guid ReceiverId { get; set; }

        public override Boolean HasResponse => true;

        protected override Object ExecuteInternal(global::ClientProcessorExecContext clientProcessorExecContext)
        {
            clientProcessorExecContext.ConfirmMessageInMessenger(MessageId, ReceiverId);
            // The response value is null; completion of the call is all the caller receives.
            return null;
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class SendMessageCommandProcessor : ClientSideProcessor
    {
        public Message Message { get; set; }

        public override Boolean HasResponse => true;

        protected override Object ExecuteInternal(global::ClientProcessorExecContext clientProcessorExecContext)
        {
            clientProcessorExecContext.AddNewMessageToMessenger(Message);
            return null;
        }
    }
}
