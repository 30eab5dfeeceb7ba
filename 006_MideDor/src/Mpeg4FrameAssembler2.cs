/// <summary>
/// Parser whose Reset waits for a key frame, installs fixed sequence and visual object header
/// bytes, and drops the layer header, the init data and any pending chunks.
/// </summary>
public class Mpeg4FrameAssembler2 : Mpeg4FrameParser7
{
    public Mpeg4FrameAssembler2()
    {
    }

    public override void Reset()
    {
        AwaitingKeyFrame = true;
        SequenceHeader = new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x03 };
        VisualObjectHeader = new byte[] { 0x00, 0x00, 0x01, 0xB5, 0x0C, 0x20, 0x20, 0x20, 0x2F };

        VideoObjectLayerHeader = null;
        SpecInitData = null;
        PendingChunks.Clear();
        return;
    }
}
