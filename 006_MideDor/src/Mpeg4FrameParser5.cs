using System; 
using System.Collections.Generic; 
using Gardalor; 
using Gardalor.Frames; 
using Gardalor.Frames.Video; 

public class Mpeg4FrameParser5 
{ 
    protected IBytesMemoryManager MemoryManager; 
    /// <summary>
    /// HandleFrameData invokes this without a null check, so a handler must be attached before data
    /// is fed.
    /// </summary>
    public FrameHandler FrameReceived; 
    protected byte[] CombinedHeaders; 
    protected RawFrame[] FrameBuffer; 
    protected long StreamStartTime; 
    protected long LastFrameTime; 
    protected long FrameIndex; 
    protected long GovFrameCount; 
    protected byte[] VisualSequenceHeader; 
    protected byte[] VisualObjectHeader; 
    protected byte[] VideoObjectLayerHeader; 
    protected bool WaitingForKeyFrame = true; 
    protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>(); 

    public Mpeg4FrameParser5() 
    { 
        MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288); 
        FrameBuffer = new RawFrame[512]; 
    } 

    public virtual void Reset() 
    { 
        WaitingForKeyFrame = true; 
        VisualSequenceHeader = null; 
        VisualObjectHeader = null; 
        VideoObjectLayerHeader = null; 
        CombinedHeaders = null; 
        PendingChunks.Clear(); 
    } 

    private void BuildCombinedHeaders() 
    { 
        int first = VisualSequenceHeader.Length; 
        int second = VisualObjectHeader.Length; 
        CombinedHeaders = new byte[first + second + VideoObjectLayerHeader.Length]; 
        Buffer.BlockCopy(VisualSequenceHeader, 0, CombinedHeaders, 0, first); 
        Buffer.BlockCopy(VisualObjectHeader, 0, CombinedHeaders, first, second); 
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, CombinedHeaders, first + second, VideoObjectLayerHeader.Length); 
    } 

    /// <summary>
    /// Builds one contiguous buffer: the headers first when withHeaders is true, then every pending
    /// chunk in arrival order.
    /// </summary>
    private IReferencedBytes CollectFrameBytes(bool withHeaders) 
    { 
        int total = 0; 
        if (withHeaders) 
        { 
            total += CombinedHeaders.Length; 
        } 
        foreach (ByteSearch.ByteSegment chunk in PendingChunks) 
        { 
            total += chunk.Count; 
        } 

        byte[] buffer = new byte[total]; 
        int pos = 0; 
        if (withHeaders) 
        { 
            Buffer.BlockCopy(CombinedHeaders, 0, buffer, pos, CombinedHeaders.Length); 
            pos += CombinedHeaders.Length; 
        } 
        foreach (ByteSearch.ByteSegment chunk in PendingChunks) 
        { 
            Buffer.BlockCopy(chunk.Array, chunk.Offset, buffer, pos, chunk.Count); 
            pos += chunk.Count; 
        } 
        return MemoryManager.CreateReferencedBytesFrom(buffer); 
    } 

    public void HandleFrameData(byte[] data, int offset, int count, Guid streamId, ref long timestamp) 
    { 
        RawMPEG4Frame frame = ParseMpeg4Frame(data, offset, count, streamId, ref timestamp); 
        if (frame != null) 
        { 
            FrameReceived(frame); 
        } 
    } 

    /// <summary>
    /// Returns false and keeps the stored bytes when RangeEquals reports a match. Otherwise it
    /// stores a fresh copy and returns true, so unchanged repeated headers do not trigger a
    /// rebuild.
    /// </summary>
    private static bool StoreIfChanged(ref byte[] target, byte[] data, int offset, int count) 
    { 
        if (ByteSearch.RangeEquals(target, 0, target == null ? 0 : target.Length, data, offset, count)) 
        { 
            return false; 
        } 
        target = new byte[count]; 
        Array.Copy(data, offset, target, 0, count); 
        return true; 
    } 

    protected RawMPEG4Frame ParseMpeg4Frame(byte[] data, int offset, int count, Guid streamId, ref long timestamp) 
    { 
        RawMPEG4Frame frame = null; 
        // The range check rejects a count that runs past the end of data, and count must be at
        // least 4 because the code byte sits at offset + 3.
        if (data == null || count < 4 || data.Length - offset < count) 
        { 
            return frame; 
        } 

        int code = data[offset + 3]; 
        // Codes 0xB0 and 0xB5 and the range 0x20–0x2F go to the three header slots and never
        // become frame data.
        bool isHeader = code == 0xB0 || code == 0xB5 || (code >= 0x20 && code <= 0x2F); 
        if (isHeader) 
        { 
            bool changed; 
            if (code == 0xB0) 
            { 
                changed = StoreIfChanged(ref VisualSequenceHeader, data, offset, count); 
            } 
            else if (code == 0xB5) 
            { 
                changed = StoreIfChanged(ref VisualObjectHeader, data, offset, count); 
            } 
            else 
            { 
                changed = StoreIfChanged(ref VideoObjectLayerHeader, data, offset, count); 
            } 

            // The combined block is rebuilt only when a header changed and all three are present
            // and non-empty.
            if (changed 
                && VisualSequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null 
                && VisualSequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0) 
            { 
                BuildCombinedHeaders(); 
            } 
            return frame; 
        } 

        // Until the headers are complete, non-header chunks are dropped rather than queued.
        if (CombinedHeaders == null) 
        { 
            return frame; 
        } 

        PendingChunks.Add(new ByteSearch.ByteSegment(data, offset, count)); 
        if (code == 0xB6) 
        { 
            if (count < 5) 
            { 
                return frame; 
            } 

            int codingType = data[offset + 4] >> 6; 
            switch (codingType) 
            { 
                case 0: 
                    RawMPEG4IFrame iFrame = new RawMPEG4IFrame(); 
                    iFrame.UndecodedRefData = CollectFrameBytes(true); 
                    frame = PrepareIFrame(iFrame); 
                    WaitingForKeyFrame = false; 
                    break; 

                case 1: 
                    if (!WaitingForKeyFrame) 
                    { 
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame(); 
                        pFrame.UndecodedRefData = CollectFrameBytes(false); 
                        frame = ValidateGovLength(pFrame); 
                    } 
                    else 
                    { 
                        PendingChunks.Clear(); 
                    } 
                    break; 

                case 2: 
                    PendingChunks.Clear();
                    // Pending chunks are cleared before throwing so that the next frame starts
                    // empty. The exception propagates out through HandleFrameData.
                    throw new Exception("Неверный тип КАДРА : тип кадра = B"); 

                default: 
                    PendingChunks.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)"); 
            } 
            PendingChunks.Clear(); 
        } 
        return frame; 
    } 

    protected RawMPEG4IFrame PrepareIFrame(RawMPEG4IFrame frame) 
    { 
        GovFrameCount = 0L; 
        frame.SpecInitData = CombinedHeaders; 
        return frame; 
    } 

    protected RawMPEG4PFrame ValidateGovLength(RawMPEG4PFrame frame) 
    { 
        GovFrameCount++; 
        if (GovFrameCount > CameraSettings.MaxGovSize) 
        { 
            PendingChunks.Clear();
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры."); 
        } 
        return frame; 
    } 

    public delegate void FrameHandler(RawMPEG4Frame frame); 
} 
