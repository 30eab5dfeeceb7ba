/*
 * Rebuilds MPEG-4 Visual frames from units whose fourth byte is read as a start code. Header units
 * with codes 176, 181 or 32–47 are stored in Sps, Pps and VideoObjectLayer. Once all three are
 * present and non-empty, any change rejoins them into ParameterSets. Other units queue in
 * PendingChunks until a code 182 unit arrives, whose coding type turns the queue into an I-frame
 * prefixed with ParameterSets or a P-frame, or discards it. ProcessBuffer hands each completed
 * frame to FrameReceived.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class RtpFrameParser
{
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);

    protected IBytesMemoryManager memoryManager;
    public FrameReceivedHandler FrameReceived;
    protected byte[] ParameterSets;
    protected RawFrame[] FrameBuffer;
    protected long StreamOffset;
    protected long _gopMaxLen;
    protected long _onVideoReceivedCounter;
    protected long PFrameCount;
    protected byte[] Sps;
    protected byte[] Pps;
    protected byte[] VideoObjectLayer;
    /// <summary>
    /// Set until an I-frame is emitted and again by Reset; P-frames are discarded while it is set.
    /// </summary>
    protected bool awaitingIFrame = true;
    /// <summary>
    /// Units since the last frame, cleared once a code 182 unit yields or discards a frame.
    /// </summary>
    protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>();

    public RtpFrameParser()
    {
        // Wraps each joined frame buffer in JoinFramesBuffer.
        this.memoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        this.FrameBuffer = new RawFrame[512];
    }
    
    /// <summary>
    /// After Reset, all frame units are dropped until the three header units arrive again, and
    /// P-frames are dropped until the next I-frame. PFrameCount is left alone but that I-frame
    /// zeroes it.
    /// </summary>
    public virtual void Reset()
    {
        this.awaitingIFrame = true;
        this.Sps = (byte[]) null;
        this.Pps = (byte[]) null;
        this.VideoObjectLayer = (byte[]) null;
        this.ParameterSets = (byte[]) null;
        this.PendingChunks.Clear();
    }

    /// <summary>
    /// Order is Sps, Pps, VideoObjectLayer; lengths 20, 10 and 15 give a 45-byte array. Called only
    /// when all three are non-empty.
    /// </summary>
    private void UpdateStreamInitData()
    {
        this.ParameterSets = new byte[this.Sps.Length + this.Pps.Length + this.VideoObjectLayer.Length];
        Buffer.BlockCopy((Array) this.Sps, 0, (Array) this.ParameterSets, 0, this.Sps.Length);
        Buffer.BlockCopy((Array) this.Pps, 0, (Array) this.ParameterSets, this.Sps.Length, this.Pps.Length);
        Buffer.BlockCopy((Array) this.VideoObjectLayer, 0, (Array) this.ParameterSets, this.Sps.Length + this.Pps.Length, this.VideoObjectLayer.Length);
    }

    /// <summary>
    /// Copies ParameterSets if requested, then each pending unit in arrival order, into one new
    /// array. With 45 header bytes and units of 100 and 50, inclVos true gives 195 bytes and false
    /// gives 150.
    /// </summary>
    private IReferencedBytes JoinFramesBuffer(bool inclVos)
    {
        int length = 0;
        if (inclVos)
            length += this.ParameterSets.Length;
        foreach (ByteSearch.ByteSegment frameBuffer in PendingChunks)
            length += frameBuffer.Count;
        byte[] toBytes = new byte[length];
        int dstOffset = 0;
        if (inclVos)
        {
            Buffer.BlockCopy((Array) this.ParameterSets, 0, (Array) toBytes, dstOffset, this.ParameterSets.Length);
            dstOffset += this.ParameterSets.Length;
        }
        foreach (ByteSearch.ByteSegment frameBuffer in this.PendingChunks)
        {
            Buffer.BlockCopy((Array) frameBuffer.Data, frameBuffer.offset, (Array) toBytes, dstOffset, frameBuffer.Count);
            dstOffset += frameBuffer.Count;
        }
        return this.memoryManager.CreateReferencedBytesFrom(toBytes);
    }

    /// <summary>
    /// FrameReceived is invoked without a null check, so it must be set before any frame can
    /// complete.
    /// </summary>
    public void ProcessBuffer(byte[] d, int offset, int dLength, Guid tokenT, ref long sendTS)
    {
        var frame = ParseMpeg4Frame(d, offset, dLength, tokenT, ref sendTS);
        if (frame != null)
        {
            FrameReceived(frame);
        }
    }
    
    protected RawMPEG4Frame ParseMpeg4Frame(byte[] d, int offset, int dLength, Guid tokenT, ref long sendTS)
    {
        RawMPEG4Frame rawMpeG4Frame = null;           
        // Returns null for null input, units under 4 bytes, or a range running past the array end.
        if (d == null || dLength < 4 || d.Length - offset < dLength)
            return rawMpeG4Frame;
        int startCode = (int) d[offset + 3];
        switch (startCode)
        {
            case 176:                    
            case 181:
            case int layerId when layerId >= 32 && layerId <= 47:
                bool headerChanged = false;
                // A header is replaced by a copy only when its bytes differ from the stored one,
                // so repeated identical headers leave ParameterSets untouched.
                if (startCode == 176)
                {
                    if (!ByteSearch.RangeEquals(this.Sps, 0, this.Sps == null ? 0 : this.Sps.Length, d, offset, dLength))
                    {
                        this.Sps = new byte[dLength];
                        System.Array.Copy((System.Array) d, offset, (System.Array) this.Sps, 0, dLength);
                        headerChanged = true;
                    }
                }
                else if (startCode == 181)
                {
                    if (!ByteSearch.RangeEquals(this.Pps, 0, this.Pps == null ? 0 : this.Pps.Length, d, offset, dLength))
                    {
                        this.Pps = new byte[dLength];
                        System.Array.Copy((System.Array) d, offset, (System.Array) this.Pps, 0, dLength);
                        headerChanged = true;
                    }
                }
                else if (!ByteSearch.RangeEquals(this.VideoObjectLayer, 0, this.VideoObjectLayer == null ? 0 : this.VideoObjectLayer.Length, d, offset, dLength))
                {
                    this.VideoObjectLayer = new byte[dLength];
                    System.Array.Copy((System.Array) d, offset, (System.Array) this.VideoObjectLayer, 0, dLength);
                    headerChanged = true;
                }
                if (headerChanged && this.Sps != null && (this.Pps != null && this.VideoObjectLayer != null) && (this.Sps.Length > 0 && this.Pps.Length > 0 && this.VideoObjectLayer.Length > 0))
                    this.UpdateStreamInitData();
                return rawMpeG4Frame;
            default:
                // Until a full header set exists, units are dropped rather than queued.
                if (this.ParameterSets == null)
                    return rawMpeG4Frame;
                this.PendingChunks.Add(new ByteSearch.ByteSegment(d, offset, dLength));
                // Code 182 ends a frame, and the top two bits of the next byte give its type: 0 I,
                // 1 P, 2 B, 3 other. With fewer than 5 bytes, the unit stays queued and no frame
                // is made.
                if (startCode == 182)
                {
                    if (dLength < 5)
                        return rawMpeG4Frame;
                    switch (d[offset + 4] >> 6)
                    {
                        case 0:
                            RawMPEG4IFrame f1 = new RawMPEG4IFrame();
                            f1.UndecodedRefData = this.JoinFramesBuffer(true);
                            rawMpeG4Frame = (RawMPEG4Frame) this.OnIFrame(f1);
                            this.awaitingIFrame = false;
                            break;
                        case 1:
                            // P-frame units arriving before the first I-frame are discarded.
                            if (!this.awaitingIFrame)
                            {
                                RawMPEG4PFrame f2 = new RawMPEG4PFrame();
                                f2.UndecodedRefData = this.JoinFramesBuffer(false);
                                rawMpeG4Frame = (RawMPEG4Frame) this.CheckGovLength(f2);
                                break;
                            }
                            this.PendingChunks.Clear();
                            break;
                        case 2:
                            // These throws leave PendingChunks uncleared.
                            throw new Exception("Неверный тип КАДРА : тип кадра = B");
                        default:
                            throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                    }
                    this.PendingChunks.Clear();
                }
                return rawMpeG4Frame;
        }
    }

    /// <summary>
    /// Zeroes the P-frame count that CheckGovLength limits and attaches the current ParameterSets.
    /// </summary>
    protected RawMPEG4IFrame OnIFrame(RawMPEG4IFrame frame)
    {
        this.PFrameCount = 0L;
        frame.SpecInitData = this.ParameterSets;
        return frame;
    }

    /// <summary>
    /// Counts P-frames since the last I-frame; with MaxGovSize 30, the 30th passes and the 31st
    /// throws.
    /// </summary>
    protected RawMPEG4PFrame CheckGovLength(RawMPEG4PFrame frame)
    {
        var counter = ++this.PFrameCount;
        if (counter > CameraSettings.MaxGovSize)
            throw new ApplicationException($"Слишком большой размер GOV (более {CameraSettings.MaxGovSize}), уменьшите размер GOV в настройке камеры.");
        return frame;
    }
}
