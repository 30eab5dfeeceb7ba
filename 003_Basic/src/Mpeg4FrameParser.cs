using System;
using System.Collections.Generic;

public class Mpeg4FrameParser
{
    protected byte[] HeaderBlock;     // Sequence, visual object and video object layer headers joined
    protected int GovFrameCount;// Count of P-frames since the last I-frame

    readonly Gardalor.IBytesMemoryManager _memoryManager;
	readonly DeviceDumpWriter _dumpWriter;
	
    protected byte[] SequenceHeader;             // Visual Object Sequence Start
    protected byte[] VisualObjectHeader; // Visual Object Start
    protected byte[] VideoObjectLayerHeader;     // Video Object Layer Start
	
	/// <summary>
	/// Set at construction and by Reset, cleared by the first I-frame; while set, P-frames are
	/// discarded together with their queued chunks.
	/// </summary>
	protected bool awaitingKeyFrame = true;
	
    protected List<ByteSearch.FrameChunk> pendingChunks = new List<ByteSearch.FrameChunk>(16);

    public Mpeg4FrameParser(Gardalor.IBytesMemoryManager manager)
    {
        _memoryManager = manager;

        // Seeds default sequence and visual object headers through the normal parse path, so a
        // stream that only carries a video object layer header still completes HeaderBlock.
        byte[] vopStartCode = new byte[] { 0x0, 0x0, 0x1, 0xB0, 0x1 };
        byte[] vosObjectCode = new byte[] { 0x0, 0x0, 0x1, 0xB5, 0x9 };
        Parse(vopStartCode, 0, vopStartCode.Length);
        Parse(vosObjectCode, 0, vosObjectCode.Length);
    }

    protected void BuildHeaderBlock()
    {
        // Concatenates in stream order: sequence, visual object, then video object layer; for
        // example, lengths 5, 5 and 18 give a 28-byte block.
        HeaderBlock = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, HeaderBlock, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, HeaderBlock, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, HeaderBlock, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Raw Frame assemble
    /// </summary>
    protected Gardalor.IReferencedBytes BuildFrameBytes(bool addVOS)
    {
        // Sizes the output exactly: with a 28-byte HeaderBlock and queued chunks of 7 and 900
        // bytes, the total is 935 when addVOS is true and 907 otherwise.
        int totalSize = 0;
        if (addVOS) totalSize += HeaderBlock.Length;

        int sgmsize = 0;
        foreach (ByteSearch.FrameChunk seg in pendingChunks)
        {
            sgmsize += seg.Size;
        }

        totalSize += sgmsize;

        var rbyte = _memoryManager.CreateReferencedBytes(totalSize);
        // Writing starts at rbyte.Offset because the returned bytes occupy a region of
        // rbyte.Buffer beginning there, not at index zero.
        int rbyteindex = rbyte.Offset;

        if (addVOS)
        {
            Buffer.BlockCopy(HeaderBlock, 0, rbyte.Buffer, rbyteindex, HeaderBlock.Length);
            rbyteindex += HeaderBlock.Length;
        }

        foreach (ByteSearch.FrameChunk i in pendingChunks)
        {
            Buffer.BlockCopy(i.Buffer, i.Offset, rbyte.Buffer, rbyteindex, i.Size);
            rbyteindex += i.Size;
        }

        return rbyte;
    }

    public Gardalor.Frames.Video.RawMPEG4Frame Parse(byte[] buffer, int offset, int size)
    {
        return ParseFrame(buffer, offset, size);
    }

    protected virtual void OnUserData(byte[] buffer, int offset, int size)
    {
    }

    /// <summary>
    /// Add Segment and if we have enough, prepare frame
    /// </summary>
    protected virtual Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(byte[] buffer, int offset, int size)
    {
        Gardalor.Frames.Video.RawMPEG4Frame rawFrame = null;
        // Fewer than four bytes cannot hold the three-byte prefix plus the start code value read
        // at offset + 3.
        if (buffer == null || size < 4)
        {
            return null;
        }

        // Assumes the chunk begins with the 00 00 01 prefix, so the fourth byte is the start code
        // value.
        int vop_start_code = (int)buffer[offset + 3];
        bool isHeader;
        switch (vop_start_code)
        {
            case 0xb0:
            case 0xb5:
                isHeader = true;
                break;
            default:
                // Values 0x20 to 0x2F are video object layer start codes; every other value is
                // treated as non-header.
                isHeader = vop_start_code >= 0x20 && vop_start_code <= 0x2f;
                break;
        }
		
        if (isHeader)
        {
            bool flagRefreshVOL = false;
            switch ((int)buffer[offset + 3])
            {
                case 0xB0:
                    if (SequenceHeader == null ||
                        !ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader.Length, buffer, offset, size))
                    {
                        SequenceHeader = new byte[size];
                        System.Buffer.BlockCopy(buffer, offset, SequenceHeader, 0, size);
                        flagRefreshVOL = true;
                    }
                    break;
                case 0xB5:
                    if (VisualObjectHeader == null ||
                        !ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader.Length, buffer, offset, size))
                    {
                        VisualObjectHeader = new byte[size];
                        System.Buffer.BlockCopy(buffer, offset, VisualObjectHeader, 0, size);
                        flagRefreshVOL = true;
                    }
                    break;
                default:
                    if (VideoObjectLayerHeader == null ||
                        !ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader.Length, buffer, offset, size))
                    {
                        VideoObjectLayerHeader = new byte[size];
                        System.Buffer.BlockCopy(buffer, offset, VideoObjectLayerHeader, 0, size);
                        flagRefreshVOL = true;
                    }
                    break;
            }
		
            // HeaderBlock is rebuilt only when a header actually changed and all three are known,
            // so repeated identical headers leave it untouched.
            if (flagRefreshVOL && SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null)
            {
                BuildHeaderBlock();
            }
            return null;
        }

        // Until all three headers are known, every non-header chunk, user data included, is
        // dropped without being queued.
        if (HeaderBlock == null)
        {
            return rawFrame;
        }

        if (vop_start_code == 0xB2)
        { //user data goes to its own handler
            
			OnUserData(buffer, offset, size);
			return null;
        }

        // Non-VOP chunks, such as group-of-VOP headers, stay queued and become part of the next
        // frame's bytes.
        pendingChunks.Add(new ByteSearch.FrameChunk(buffer, offset, size));

        if (vop_start_code == 0xB6)
        {
            if (size < 5)
            {
                return null;
            }

            // The top two bits after the VOP start code are vop_coding_type: 0 is I, 1 is P, 2 is
            // B, 3 is S.
            switch (buffer[offset + 4] >> 6)
            {
                case 0x1:
                    if (!awaitingKeyFrame)
                    {
                        ++GovFrameCount;
                        // The count keeps its value after the throw, so every later P-frame throws
                        // again until an I-frame resets it.
                        if (GovFrameCount >= VideoCodec2.DefaultCodecLatency)
                        {
                            pendingChunks.Clear();
                            throw new Basic.Exceptions.DataSizeOutOfRangeException("Слишком большой размер GOV (более " + VideoCodec2.DefaultCodecLatency + "), уменьшите размер GOV в настройке камеры.");
                        }
                        rawFrame = new Gardalor.Frames.Video.RawMPEG4PFrame(BuildFrameBytes(false));
                    }
                    break;
                case 0x0:
                    // An I-frame restarts the P-frame count and ends the key-frame wait; its bytes
                    // carry HeaderBlock in front.
                    GovFrameCount = 0;
                    awaitingKeyFrame = false;
                    rawFrame = new Gardalor.Frames.Video.RawMPEG4IFrame(BuildFrameBytes(true), HeaderBlock);
                    break;
                case 0x2:
                    pendingChunks.Clear();
                    throw new Basic.Exceptions.ParsingException("Неверный тип КАДРА : тип кадра = B");
                default:
                    pendingChunks.Clear();
                    throw new Basic.Exceptions.ParsingException("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }
            // Runs for every VOP, including P-frames skipped while awaiting a key frame, so
            // dropped frames leave no chunks behind.
            pendingChunks.Clear();
        }
        return rawFrame;
    }

    public void Reset()
    {
        // Cached headers, HeaderBlock and GovFrameCount survive; only the key-frame wait and
        // queued chunks are reset.
        awaitingKeyFrame = true;
        pendingChunks.Clear();
    }

    public static readonly byte[] StartCodePrefix = new byte[] { 0x0, 0x0, 0x1 };
    public static readonly uint MaxBufferSize = 65536u;
}
