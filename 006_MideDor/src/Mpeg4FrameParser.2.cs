/// <summary>
/// Turns a sequence of MPEG-4 start-code units into I- and P-frame objects. ParseFrame caches the
/// three configuration headers and, once all are present, joins them into InitData. Every other
/// unit is then queued in PendingPackets until a VOP unit arrives, and that unit's coding type
/// picks the frame kind. An I-frame gets the headers prepended and attached, while P-frames are
/// dropped until the first I-frame has been built. OnData passes each finished frame to
/// FrameReceived, and ResetState returns the parser to waiting for headers and a key frame.
/// </summary>
public class Mpeg4FrameParser
{
    protected Gardalor.IBytesMemoryManager MemoryManager;

    public FrameHandler FrameReceived;

    protected byte[] InitData;

    protected Gardalor.Frames.RawFrame[] FrameCache;

    protected long TimestampOffset;

    protected long BaseTimestamp;

    protected long LastTimestamp;

    /// <summary>
    /// Counts P-frames since the last I-frame; PrepareKeyFrame resets it and CheckGovLimit
    /// increments and checks it.
    /// </summary>
    protected long GovCounter;

    protected byte[] SequenceHeader;

    protected byte[] VisualObjectHeader;

    protected byte[] VideoObjectLayerHeader;

    /// <summary>
    /// Starts true so P-frames that arrive before the first I-frame are discarded rather than
    /// emitted without a reference.
    /// </summary>
    protected bool AwaitingKeyFrame = true;

    protected System.Collections.Generic.List<ByteSearch.ByteSegment> PendingPackets = new System.Collections.Generic.List<
    ByteSearch.ByteSegment>();

    public delegate void FrameHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);

    public Mpeg4FrameParser()
    {
        MemoryManager = 
        MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);

        FrameCache = new Gardalor.Frames.RawFrame[512];
    }

    /// <summary>
    /// Clearing InitData makes ParseFrame drop all non-header units until all three headers arrive
    /// again; GovCounter is left as is and is reset by the next I-frame.
    /// </summary>
    public virtual void ResetState()
    {
        AwaitingKeyFrame = true;

        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;

        InitData = null;

        PendingPackets.Clear();
    }

    /// <summary>
    /// Concatenates the headers in a fixed order: sequence, visual object, video object layer.
    /// Example: lengths 5, 9 and 18 give a 32-byte array with the layer header starting at 14. The
    /// caller guarantees all three are non-null and non-empty.
    /// </summary>
    private void BuildInitData()
    {
        InitData = 
        new byte[ SequenceHeader.Length +  VisualObjectHeader.Length + 
        VideoObjectLayerHeader.Length];

        System.Buffer.BlockCopy( 
        SequenceHeader, 0, InitData, 0, 
        SequenceHeader.Length);

        System.Buffer.BlockCopy(
        VisualObjectHeader, 0, InitData, 
        SequenceHeader.Length, 
        VisualObjectHeader.Length);        

        System.Buffer.BlockCopy(
        VideoObjectLayerHeader, 0, InitData, 
        SequenceHeader.Length + VisualObjectHeader.Length, 
        VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Works in two passes, first summing the sizes and then copying at a running position.
    /// Example: InitData of 32 bytes and packets of 100 and 40 bytes give 172 bytes, with the
    /// packets placed at 32 and 132.
    /// </summary>
    private Gardalor.IReferencedBytes CollectFrameData(bool withInitData)
    {
        int size = 0;

        if (withInitData) size += InitData.Length;
        
        foreach (ByteSearch.ByteSegment packet in PendingPackets)
        {
            size += packet.Length;
        }        

        byte[] data = null;

        data = new byte[size];

        int position = 0;

        if (withInitData)
        {
            System.Buffer.BlockCopy(InitData, 0, data, position, InitData.Length);
            position += InitData.Length;        
        }

        foreach (ByteSearch.ByteSegment packet in PendingPackets)
        {
            System.Buffer.BlockCopy(packet.Data, 
            packet.Offset, data, position, packet.Length);
        
            position += packet.Length;
        }

        return MemoryManager.CreateReferencedBytesFrom(data);
    }    

    /// <summary>
    /// FrameReceived must be assigned before the first frame completes, because it is invoked
    /// without a null check.
    /// </summary>
    public void OnData(byte[] buffer, int offset, 
    int count, System.Guid sourceId, ref long timestamp)
    {
        Gardalor.Frames.Video.RawMPEG4Frame frame = 
         ParseFrame(buffer, offset, count, sourceId, ref timestamp);

        if (frame != null) FrameReceived(frame);
    }

    protected Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(byte[] buffer, int offset, 
    int count, System.Guid sourceId, ref long timestamp)
    { 
        Gardalor.Frames.Video.RawMPEG4Frame frame = null;

        // Four bytes are the minimum for a start-code prefix plus its code byte; a count running
        // past the end of the buffer is also rejected.
        if (buffer == null || (count < 4) || buffer.Length - offset < count) return frame;

        // The fourth byte follows the 00 00 01 prefix and identifies the unit.
        int startCode = buffer[offset + 3];

        // Values 176 and 181 and the range 32–47 are the sequence, visual object and video object
        // layer headers that make up InitData.
        bool isHeader = startCode == 176 || startCode == 181 || (startCode >= 32 && startCode <= 47);

        if (isHeader)
        {
            bool changed = false;

            if (startCode == 176)
            {

                // A header is replaced only when its bytes differ from the cached copy, so a
                // repeated identical header leaves changed false and InitData untouched.
                if(!ByteSearch.
                RangeEquals(SequenceHeader, 0, 
                SequenceHeader == null ? 0 : SequenceHeader.Length, buffer, offset, count))
                {
                    SequenceHeader = new byte[count];
                    System.Array.Copy(buffer, offset, SequenceHeader, 0, count);
                    changed = true;
                }
            }
            else if (startCode == 181)
            {
                if (!ByteSearch.
                RangeEquals(VisualObjectHeader, 0, 
                VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, buffer, offset, count))
                {
                    VisualObjectHeader = new byte[count];
                    System.Array.Copy(buffer, offset, VisualObjectHeader, 0, count);
                    changed = true;
                }
            }
            else
            {
                if (!ByteSearch.
                RangeEquals(VideoObjectLayerHeader, 0,
                VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, buffer, offset, count))
                {
                    VideoObjectLayerHeader = new byte[count];
                    System.Array.Copy(buffer, offset, VideoObjectLayerHeader, 0, count);
                    changed = true;
                }
            }       

            // InitData is rebuilt only when a header actually changed and all three are present
            // and non-empty; header units themselves are never queued as frame data.
            if (changed && 
            SequenceHeader != null &&
            VisualObjectHeader != null && 
            VideoObjectLayerHeader != null && 
            SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0
            && VideoObjectLayerHeader.Length != 0)
            {
                BuildInitData();
            }

            return frame;
        }

        // Until the headers are complete, data units are dropped because no decodable I-frame
        // could be built.
        if (InitData == null) return frame;
        
        // The VOP unit is queued before it is examined, so it becomes the last part of its own
        // frame's data.
        PendingPackets.Add(new ByteSearch.ByteSegment(buffer, offset, count));

        // Only a VOP closes a frame; any other non-header unit just accumulates.
        if (startCode != 182) return frame;
        
        // A VOP too short to hold its coding type stays queued and is joined to the next frame's
        // data.
        if (count < 5) return frame;

        // The top two bits after the start code are the VOP coding type: 0 is I, 1 is P, 2 is B
        // and 3 is S. Example: a byte of 0x45 gives 69 >> 6 = 1, which is a P-frame.
        switch (buffer[offset + 4] >> 6)
        {
            case 1:

                // While waiting for a key frame, the P-frame and everything queued before it are
                // thrown away.
                if (!AwaitingKeyFrame)
                {
                    Gardalor.Frames.Video.RawMPEG4PFrame pFrame = 
                    new Gardalor.Frames.Video.RawMPEG4PFrame(); 

                    pFrame.UndecodedRefData = CollectFrameData(false);
                    PendingPackets.Clear();

                    // The queue is already cleared, so if CheckGovLimit throws, the next call
                    // starts with an empty queue.
                    frame = CheckGovLimit(pFrame);
                }
                else PendingPackets.Clear();

            break;


            case 0:


                Gardalor.Frames.Video.RawMPEG4IFrame iFrame = 
                new Gardalor.Frames.Video.RawMPEG4IFrame(); 
                
                // InitData is prepended so each key frame carries the configuration needed to
                // decode it on its own.
                iFrame.UndecodedRefData = CollectFrameData(true);    

                frame = PrepareKeyFrame(iFrame);
            
                AwaitingKeyFrame = false;

            break;

            // The queue is cleared before throwing so the rejected frame's units do not leak into
            // the next frame; a coding type of 3 goes to the default case.
            case 2:  PendingPackets.Clear(); throw new System.Exception("Неверный тип КАДРА : тип кадра = B");

                          default: PendingPackets.Clear(); throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, " + "B, S)");
        }

        // This covers the I-frame case, which does not clear the queue itself.
        PendingPackets.Clear();

        return frame;
    }

    /// <summary>
    /// SpecInitData refers to the current InitData array; BuildInitData always allocates a new
    /// array, so earlier key frames keep the headers they were built with.
    /// </summary>
    protected Gardalor.Frames.Video.RawMPEG4IFrame PrepareKeyFrame(Gardalor.Frames.Video.RawMPEG4IFrame frame)
    {
        GovCounter = 0L;

        frame.SpecInitData = InitData;

        return frame;
    }

    /// <summary>
    /// Pre-increment means that with a MaxGovSize of 30 the 30th P-frame passes and the 31st
    /// throws. The counter keeps growing after a throw, so every P-frame fails until the next
    /// I-frame resets it.
    /// </summary>
    protected Gardalor.Frames.Video.RawMPEG4PFrame CheckGovLimit(
        Gardalor.Frames.Video.RawMPEG4PFrame frame)
    {
        if (++GovCounter >
            CameraSettings.MaxGovSize)
        {
            throw new System.ApplicationException("Слишком большой размер GOV (более " + 
            CameraSettings.MaxGovSize + 
            "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }
}
