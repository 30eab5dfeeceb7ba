/*
 * On Reset, sets the MPEG-4 assembler to wait for a key frame with fixed sequence and visual
 * object headers. It clears the layer header, the combined header data and the pending segments.
 */
namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public class Mpeg4Sink : Mpeg4FrameAssembler
    {
        public Mpeg4Sink() : base()
        {
        }

        public override void Reset()
        {
            IsWaitingForKeyFrame = true;
            SequenceHeader = new byte[] { 0x00, 0x00, 0x01, 0xb0, 0x03 };
            VisualObjectHeader = new byte[] { 0x00, 0x00, 0x01, 0xb5, 0x0c, 0x20, 0x20, 0x20, 0x2f };
            VideoObjectLayerHeader = null;
            CombinedHeaderData = null;
            PendingSegments.Clear();
        }
    }
}
