/*
 * Turns MPEG-4 video chunks into frames and raises FrameReceived for each one finished. Each call
 * to ProcessData passes one chunk that starts with a 4-byte start code. Header chunks are cached,
 * and once all three kinds are held they are joined into ConfigData. Other chunks wait in
 * PendingChunks until a VOP chunk (start code 0xB6) arrives. Its coding type then builds an
 * I-frame, with the config in front and the GOV counter reset, or a P-frame, which is published
 * only after a key frame and counted against a GOV limit. Reset drops the cached headers and
 * pending chunks, so a new header set and an I-frame are needed again.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Interfaces;
using System;
using System.Collections.Generic;

public class Mpeg4FrameReader
{
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);

    protected IBytesMemoryManager MemoryManager;
    public FrameReceivedHandler FrameReceived;
    /// <summary>
    /// Holds the three headers joined by MakeSpecData. It stays null until all three are present,
    /// and while it is null every non-header chunk is thrown away.
    /// </summary>
    protected byte[] ConfigData;
    protected byte[] VisualSequenceHeader;

    protected byte[] VisualObjectHeader;

    protected RawFrame[] FrameBuffer;
    protected byte[] VideoObjectLayerHeader;
#pragma warning disable 414
    /// <summary>
    /// True from construction and after Reset until the first I-frame is built. While it is true,
    /// P-frames are dropped together with their pending chunks.
    /// </summary>
    protected bool AwaitingKeyFrame = true;
#pragma warning restore 414
    protected long PendingCount;
    /// <summary>
    /// Non-header chunks received since the last VOP was handled. Each one records an array, an
    /// offset and a byte count, as read in ReferenceDataOfUnpublishedParts.
    /// </summary>
    protected List<RtspResponseParser.PendingChunk> PendingChunks = new List<RtspResponseParser.PendingChunk>();


    protected long PendingSize;
    protected long ObjectCount;
    /// <summary>
    /// Counts P-frames published since the last I-frame. ApplyConfigToIFrame resets it and
    /// CheckGovSize increments and checks it.
    /// </summary>
    protected long GovFrameCount;

    public Mpeg4FrameReader()
    {
        MemoryManager = FrameServices._nT6zSrNHKQ1BEJfdSTLIDeKUPRU().CreateBytesMemoryManager(0x1000000, 0x80000);
        FrameBuffer = new RawFrame[512];
    }

    /// <summary>
    /// GovFrameCount is not touched here. It is only reset by the next I-frame.
    /// </summary>
    public virtual void Reset()
    {
        AwaitingKeyFrame = true;
        VisualSequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        ConfigData = null;
        PendingChunks.Clear();
    }

    private void MakeSpecData()
    {
        // The buffer holds the headers in this order: sequence, object, layer. For example,
        // lengths 5, 4 and 20 give a 29-byte buffer with the layer header starting at offset 9.
        ConfigData = new byte[VisualSequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];

        Buffer.BlockCopy(VisualSequenceHeader, 0,
                         ConfigData, 0,
                         VisualSequenceHeader.Length);

        Buffer.BlockCopy(VisualObjectHeader, 0,
                         ConfigData, VisualSequenceHeader.Length,
                         VisualObjectHeader.Length);

        Buffer.BlockCopy(VideoObjectLayerHeader, 0,
                         ConfigData, VisualSequenceHeader.Length + VisualObjectHeader.Length,
                         VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Sums the byte counts first so that one array is allocated. It then copies ConfigData (for
    /// I-frames only) followed by every pending chunk in arrival order. ParseFrame clears
    /// PendingChunks afterwards.
    /// </summary>
    private IReferencedBytes ReferenceDataOfUnpublishedParts(bool includeConfig)
    {
        int len = 0;
        if (includeConfig)
            len += ConfigData.Length;

        foreach (RtspResponseParser.PendingChunk chunk in PendingChunks)
            len += chunk._8WMBr75jURdZvyAnMehRqS5C81T;

        byte[] res = null;
        res = new byte[len];
        int offset = 0;

        if (includeConfig)
        {
            Buffer.BlockCopy(ConfigData, 0,
                             res, offset,
                             ConfigData.Length);
            offset += ConfigData.Length;
        }

        foreach (RtspResponseParser.PendingChunk chunk in PendingChunks)
        {
            Buffer.BlockCopy(chunk._wmalCd2gRlDT6M6rhbRc2th89cS, chunk._DnXmSbh7zExmkUQ5RKBOqz35l8h,
                             res, offset,
                             chunk._8WMBr75jURdZvyAnMehRqS5C81T);
            offset += chunk._8WMBr75jURdZvyAnMehRqS5C81T;
        }

        return MemoryManager.CreateReferencedBytesFrom(res);
    }

    public void ProcessData(byte[] data, int offset, int length, Guid streamId, ref long position)
    {
        RawMPEG4Frame result = ParseFrame(data, offset, length, streamId, ref position);
        if (result != null)
        {
            FrameReceived(result);
        }
    }

    protected RawMPEG4Frame ParseFrame(byte[] data, int offset, int length, Guid streamId, ref long position)
    {
        RawMPEG4Frame result = null;

        // Rejects a null array, a chunk too short to hold a start code, or a range that runs past
        // the array end, returning null.
        if (data == null || length < 4 || data.Length - offset < length)
            return result;

        int startCode = data[offset + 3];      //либо 0xB0 либо 0xB5 либо 20-2F(32-47) что значит VOP start code или VisualObjectSequence start code или video_object_start_code (32-47)
        // The fourth byte follows the 00 00 01 prefix. 0xB0, 0xB5 and 0x20–0x2F are treated as
        // headers, and any other value as frame data.
        bool isHeader = startCode == 0xB0 || startCode == 0xB5 || (startCode >= 0x20 && startCode <= 0x2f);	// video_object_start_code

        if (isHeader)
        {
            // Set only when a header was stored anew, so that ConfigData is rebuilt just on a
            // change.
            bool old = false;
            if (startCode == 0xB0)
            {
                // A header is replaced only when the helper returns false for the stored copy
                // against the new bytes. Before the first header arrives, the stored side is a
                // null array with length 0.
                if (!RtspResponseParser._pmxsCVjHzvs13pXnXynxJZsxLJO(VisualSequenceHeader, 0, VisualSequenceHeader == null ? 0 : VisualSequenceHeader.Length, data, offset, length))
                {
                    VisualSequenceHeader = new byte[length];
                    Array.Copy(data, offset, VisualSequenceHeader, 0, length);
                    old = true;
                }
            }
            else if (startCode == 0xB5)
            {
                if (!RtspResponseParser._pmxsCVjHzvs13pXnXynxJZsxLJO(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, offset, length))
                {
                    VisualObjectHeader = new byte[length];
                    Array.Copy(data, offset, VisualObjectHeader, 0, length);
                    old = true;
                }
            }
            else
            {
                if (!RtspResponseParser._pmxsCVjHzvs13pXnXynxJZsxLJO(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, data, offset, length))
                {
                    VideoObjectLayerHeader = new byte[length];
                    Array.Copy(data, offset, VideoObjectLayerHeader, 0, length);
                    old = true;
                }
            }

            // All three headers must be present and non-empty, so ConfigData appears only after
            // the full set has arrived.
            if (old &&
                VisualSequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null &&
                VisualSequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0)
            {
                MakeSpecData();
            }

            // Header chunks never go into PendingChunks. They reach frames only through ConfigData
            // on I-frames.
            return result;
        }

        if (ConfigData == null){ return result; }

        PendingChunks.Add(new RtspResponseParser.PendingChunk(data, offset, length));

        // Non-header chunks with other start codes stay pending and go in front of the next VOP's
        // data.
        if (startCode == 0xb6)
        {
            // The coding type sits in the fifth byte. A shorter VOP chunk returns null and stays
            // pending.
            if (length < 5)
                return result;

            // The top two bits of the fifth byte give the coding type. For example, 0x40 gives 1
            // (P), 0x3F gives 0 (I), 0x80 gives 2 (B) and 0xC0 gives 3.
            switch ((int)((uint)data[offset + 4] >> 6 & 3U))
            {
                case 1:
                    //P
                    if (!AwaitingKeyFrame)
                    {
                        RawMPEG4PFrame frame = new RawMPEG4PFrame();
                        // P-frames carry only the pending chunks, without config.
                        frame.UndecodedRefData = ReferenceDataOfUnpublishedParts(false);

                        result = CheckGovSize(frame);
                    }
                    else
                        PendingChunks.Clear();
                    break;

                case 0:
                    //I
                    RawMPEG4IFrame frame2 = new RawMPEG4IFrame();
                    // I-frames carry ConfigData in front of the pending chunks, so a decoder can
                    // start from them.
                    frame2.UndecodedRefData = ReferenceDataOfUnpublishedParts(true);

                    result = ApplyConfigToIFrame(frame2);
                    AwaitingKeyFrame = false;
                    break;
                case 2:
                    //B
                    throw new Exception("Invalid frame type: frame type = b");

                default:
                    //S
                    throw new Exception("Invalid frame type (frame is not I, P, B, S)");
            }
            // Runs after I- and P-frames, so the next frame starts from an empty list.
            PendingChunks.Clear();
        }

        return result;
    }

    protected RawMPEG4IFrame ApplyConfigToIFrame(RawMPEG4IFrame frame)
    {
        GovFrameCount = 0;
        frame.SpecInitData = ConfigData;
        return frame;
    }

    protected RawMPEG4PFrame CheckGovSize(RawMPEG4PFrame frame)
    {
        // Pre-increments before comparing. With a limit of N, the first N P-frames after an
        // I-frame pass and the next one throws.
        if (++GovFrameCount > (long)EncoderSettings._xgXWobFCneBHJ52MuODv8B3vAtP)
            throw new ApplicationException("Too large gov size (more " + EncoderSettings._xgXWobFCneBHJ52MuODv8B3vAtP.ToString() + "), reduce the size of the GOV in the camera setting.");

        return frame;
    }

}
