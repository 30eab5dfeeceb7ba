namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public class Mpeg4Sink : Mpeg4FrameAssembler
    {
        public Mpeg4Sink() : base()
        {
        }

        /// <summary>
        /// Each stream starts waiting for config, with fixed header bytes and nothing buffered.
        /// </summary>
        public override void ResetState()
        {
            waitingForConfig = true;
            visualObjectSequenceHeader = new byte[] { 0x00, 0x00, 0x01, 0xb0, 0x03 };
            visualObjectHeader = new byte[] { 0x00, 0x00, 0x01, 0xb5, 0x0c, 0x20, 0x20, 0x20, 0x2f };
            configData = null;
            pendingFrame = null;
            chunks.Clear();
        }
    }
}
