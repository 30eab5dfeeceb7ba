/*
 * Pairs a handler that takes a ByteDataChunk with the one-byte input id it concerns; both are
 * public fields set by the constructor.
 */
namespace CameraStreaming
{
    using StreamHelpers;

    public class DigitalInputSubscription
    {
        public System.Action<Basic.Data.ByteDataChunk> OnInputChanged;
        public byte InputId;
        public DigitalInputSubscription(System.Action<Basic.Data.ByteDataChunk> handler, byte inputId)
        {
            OnInputChanged = handler;
            InputId = inputId;
        }
    }
}
