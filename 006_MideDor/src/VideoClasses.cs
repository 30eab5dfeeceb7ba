/*
 * Mpeg4StreamReader takes one MPEG-4 start-code unit per call, keeps the three header units, and
 * builds whole frames from the units in between. Header units are those whose fourth byte is 0xb0,
 * 0xb5 or 0x20 to 0x2f; once all three are known they are joined into SequenceHeader. Every other
 * unit is queued in PendingChunks until a 0xb6 unit arrives, and bits in its fifth byte decide
 * whether the queue becomes an I-frame or a P-frame. I-frames carry the header in front and
 * restart the GOV count, P-frames before the first I-frame are dropped, and each finished frame
 * goes out through FrameReceived. LockedStream4 pairs a stream with an object to lock on.
 */
using System;
using System.IO;
using Gardalor;
using Gardalor.Frames;
using System.Collections.Generic;
using Gardalor.Frames.Video;

public class Mpeg4StreamReader
{
    #region Конструктор и деструктор

    public Mpeg4StreamReader()
    {
        // The arguments are 16 MiB (16777216) and 512 KiB (524288); this manager wraps the bytes
        // of each assembled frame.
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(1024 * 1024 * 16L, 512 * 1024);
        FrameBuffer = new RawFrame[512];
    }

    #endregion

    #region Данные

    protected IBytesMemoryManager MemoryManager;
    public FrameReceivedHandler FrameReceived;
    /// <summary>
    /// Null until all three header units are known; while null, ExtractFrame does not queue
    /// non-header units.
    /// </summary>
    protected byte[] SequenceHeader;
    protected RawFrame[] FrameBuffer;
    protected long PendingTimestamp;
    protected long BaseTimestamp;
    protected long LastTimestamp;
    protected long GovCounter;
    protected byte[] SequenceStartData;
    protected byte[] VisualObjectData;
    protected byte[] VideoLayerData;
    /// <summary>
    /// Stays true until the first I-frame, so P-frames that arrive before it are dropped.
    /// </summary>
    protected bool AwaitingKeyFrame = true;
    /// <summary>
    /// Units received since the last frame boundary, in arrival order; ConstructRefData copies them
    /// out in this order.
    /// </summary>
    protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>();

    #endregion

    #region Методы и обработчики

    /// <summary>
    /// Goes back to waiting for headers and a keyframe; GovCounter and the timestamp fields are
    /// left as they are.
    /// </summary>
    public virtual void Reset()
    {
        AwaitingKeyFrame = true;
        SequenceStartData = null;
        VisualObjectData = null;
        VideoLayerData = null;
        SequenceHeader = null;
        PendingChunks.Clear();
    }

    /// <summary>
    /// The order is start data, visual object data, then layer data; for example, lengths 5, 9 and
    /// 18 give a 32-byte header with the layer data at offset 14.
    /// </summary>
    private void ConstructInitData()
    {
        SequenceHeader = new byte[SequenceStartData.Length + VisualObjectData.Length + VideoLayerData.Length];
        Buffer.BlockCopy(SequenceStartData, 0, SequenceHeader, 0, SequenceStartData.Length);
        Buffer.BlockCopy(VisualObjectData, 0, SequenceHeader, SequenceStartData.Length, VisualObjectData.Length);
        Buffer.BlockCopy(VideoLayerData, 0, SequenceHeader, SequenceStartData.Length + VisualObjectData.Length, VideoLayerData.Length);
    }

    /// <summary>
    /// b puts SequenceHeader in front of the queued units and is true only for I-frames; for
    /// example, a 32-byte header and chunks of 10 and 4000 bytes give 4042 bytes.
    /// </summary>
    private IReferencedBytes ConstructRefData(bool b)
    {
        int totalLen = 0;
        if (b)
            totalLen += SequenceHeader.Length;
        foreach (var seg in PendingChunks)
            totalLen += seg.Length;
        byte[] data;
        data = null;
        data = new byte[totalLen];
        int index = 0;
        if (b)
        {
            Buffer.BlockCopy(SequenceHeader, 0, data, index, SequenceHeader.Length);
            index += SequenceHeader.Length;
        }
        foreach (var seg in PendingChunks)
        {
            Buffer.BlockCopy(seg.Data, seg.Index, data, index, seg.Length);
            index += seg.Length;
        }
        return MemoryManager.CreateReferencedBytesFrom(data);
    }

    /// <summary>
    /// A frame is raised through FrameReceived only when this unit completes one; header units and
    /// plain queued units raise nothing.
    /// </summary>
    public void ProcessInput(byte[] data, int position, int length, Guid frameInfo, ref long timestamp)
    {

        Gardalor.Frames.Video.RawMPEG4Frame theRawMPEG4Frame = ExtractFrame(data, position, length, frameInfo, ref timestamp);

        if (theRawMPEG4Frame != null)
            FrameReceived.Invoke(theRawMPEG4Frame);
    }

    //position..position+length-1 - текущий кадр
    protected Gardalor.Frames.Video.RawMPEG4Frame ExtractFrame(byte[] data, int position, int length, Guid frameInfo, ref long timestamp)
    {
        Gardalor.Frames.Video.RawMPEG4Frame result = null;
        // A unit needs at least the three-byte prefix plus its code byte, and the whole range must
        // fit inside data.
        if (data == null || length < 4 || data.Length - position < length)
            return result;

        // Byte 3 is the code that follows the 00 00 01 prefix.
        int nal_unit_type = data[position + 3];
        switch (nal_unit_type)
        {
            case 0xb0:
            case 0xb5:
            case 0x20:
            case 0x21:
            case 0x22:
            case 0x23:
            case 0x24:
            case 0x25:
            case 0x26:
            case 0x27:
            case 0x28:
            case 0x29:
            case 0x2a:
            case 0x2b:
            case 0x2c:
            case 0x2d:
            case 0x2e:
            case 0x2f:
                {
                    bool changed = false;
                    if (nal_unit_type == 0xb0)
                    {
                        // The stored copy is replaced only when the content differs, so a repeated
                        // identical header does not rebuild SequenceHeader; a null field compares
                        // as length 0.
                        if (!ByteSearch.RangeEquals(SequenceStartData, 0, SequenceStartData == null ? 0 : SequenceStartData.Length, data, position, length))
                        {
                            SequenceStartData = new byte[length];
                            System.Array.Copy(data, position, SequenceStartData, 0, length);
                            changed = true;
                        }
                    }
                    else if (nal_unit_type == 0xb5)
                    {
                        if (!ByteSearch.RangeEquals(VisualObjectData, 0, VisualObjectData == null ? 0 : VisualObjectData.Length, data, position, length))
                        {
                            VisualObjectData = new byte[length];
                            System.Array.Copy(data, position, VisualObjectData, 0, length);
                            changed = true;
                        }
                    }
                    else
                    {
                        if (!ByteSearch.RangeEquals(VideoLayerData, 0, VideoLayerData == null ? 0 : VideoLayerData.Length, data, position, length))
                        {
                            VideoLayerData = new byte[length];
                            System.Array.Copy(data, position, VideoLayerData, 0, length);
                            changed = true;
                        }
                    }
                    // SequenceHeader is rebuilt only after a change, and only when all three parts
                    // are present and not empty.
                    if (changed && SequenceStartData != null && VisualObjectData != null && VideoLayerData != null && SequenceStartData.Length != 0 && VisualObjectData.Length != 0 && VideoLayerData.Length != 0)
                        ConstructInitData();
                }
                break;
            default:
                {
                    // Units that arrive before the headers are complete are dropped.
                    if (SequenceHeader != null)
                    {
                        PendingChunks.Add(new ByteSearch.ByteSegment(data, position, length));
                        // Only 0xb6 closes a frame; any other unit just waits in the queue.
                        if (nal_unit_type == 0xb6)
                        {
                            if (length >= 5)
                            {
                                // The top two bits of byte 4 give the coding type: 0 is I, 1 is P,
                                // 2 is B and 3 is the rest; for example, 0x58 >> 6 = 1 gives a
                                // P-frame.
                                switch ((data[position + 4] >> 6))
                                {
                                    case 1:
                                        // Before the first I-frame, the queued units are thrown
                                        // away, so output starts at a keyframe.
                                        if (!AwaitingKeyFrame)
                                        {
                                            Gardalor.Frames.Video.RawMPEG4PFrame theRawMPEG4PFrame = new Gardalor.Frames.Video.RawMPEG4PFrame();
                                            theRawMPEG4PFrame.UndecodedRefData = ConstructRefData(false);
                                            PendingChunks.Clear();
                                            result = PreparePFrame(theRawMPEG4PFrame);
                                        }
                                        else
                                            PendingChunks.Clear();
                                        break;
                                    case 0:
                                        Gardalor.Frames.Video.RawMPEG4IFrame theRawMPEG4IFrame = new Gardalor.Frames.Video.RawMPEG4IFrame();
                                        theRawMPEG4IFrame.UndecodedRefData = ConstructRefData(true);
                                        result = PrepareIFrame(theRawMPEG4IFrame);
                                        AwaitingKeyFrame = false;
                                        break;
                                    case 2:
                                        PendingChunks.Clear();
                                        // The queue is cleared before throwing, so the next call
                                        // starts with nothing queued.
                                        throw new Exception("Неверный тип КАДРА : тип кадра = B");
                                    default:
                                        PendingChunks.Clear();
                                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                                }
                                // This clears the queue after an I-frame as well; the P path has
                                // already cleared it.
                                PendingChunks.Clear();
                            }
                        }
                    }
                }
                break;
        }
        return result;
    }


    protected Gardalor.Frames.Video.RawMPEG4IFrame PrepareIFrame(Gardalor.Frames.Video.RawMPEG4IFrame frame)
    {
        // The count of P-frames starts again at each I-frame, and the header is attached as
        // SpecInitData.
        GovCounter = 0;
        frame.SpecInitData = SequenceHeader;
        return frame;
    }

    protected Gardalor.Frames.Video.RawMPEG4PFrame PreparePFrame(Gardalor.Frames.Video.RawMPEG4PFrame frame)
    {
        // This counts P-frames since the last I-frame; for example, with MaxGovSize 30 the 31st
        // one throws, and the queue is already empty by then.
        if (++GovCounter > CameraSettings.MaxGovSize)
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        return frame;
    }

    #endregion

    #region Типы

    public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);

    #endregion
}

/// <summary>
/// The class takes no lock itself; callers are expected to lock SyncRoot around their use of
/// BaseStream.
/// </summary>
public class LockedStream4
{
    public Stream BaseStream;
    public Object SyncRoot;
    public LockedStream4(Stream baseStream)
    {
        BaseStream = baseStream;
        SyncRoot = new Object();
    }
}
