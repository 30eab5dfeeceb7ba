/*
 * Rebuilds MPEG-4 video frames from separate units, each handed to ParseFrame as one buffer slice.
 * The fourth byte of a unit selects its role. Values 176, 181 and 32 to 47 are header units,
 * cached in SequenceHeader, VisualObjectHeader and VideoObjectLayerHeader, which PreprocessRecord
 * joins into ConfigData once all three are present. Other units collect in PendingPackets, and a
 * unit with value 182 completes a frame whose kind comes from the top two bits of the fifth byte.
 * I-frames carry ConfigData in front of their data and reset the GOV counter; P-frames are emitted
 * only after an I-frame and are counted against CameraSettings.MaxGovSize.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class GetFramesMPEG4
{
    /// <summary>
    /// Copies of the units received since the last completed frame, in arrival order.
    /// </summary>
    protected List<ByteSearch.ByteSegment> PendingPackets = new List<ByteSearch.ByteSegment>();
    protected IBytesMemoryManager BytesMemoryManager;
    public FrameHandler FrameReceived;
    protected byte[] VideoObjectLayerHeader;
    protected RawFrame[] FrameBuffer;
    protected long FrameTimestamp;
    protected long m_VideoCaptureFrequencyInKhz;
    protected long m_VideoCaptureFrequencyInMs;
    protected long GovFrameCount;
    protected byte[] ConfigData;
    protected byte[] SequenceHeader;
    protected byte[] VisualObjectHeader;
    /// <summary>
    /// While this is true, P-frames are discarded; the first I-frame clears it and Reset sets it
    /// again.
    /// </summary>
    protected bool AwaitingKeyFrame = true;

    public GetFramesMPEG4()
    {
        BytesMemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216, 524288);
        FrameBuffer = new RawFrame[512];
    }

    public virtual void Reset()
    {
        // With ConfigData cleared, ParseFrame drops picture units until a full set of headers
        // arrives again.
        AwaitingKeyFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        ConfigData = null;
        PendingPackets.Clear();
    }

    private void PreprocessRecord()
    {
        // The three headers are joined in a fixed order: with lengths 10, 9 and 18, the 37-byte
        // result holds them at offsets 0, 10 and 19. A new array is built each time, so frames
        // already given the old ConfigData keep it.
        ConfigData =
            new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, ConfigData, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, ConfigData, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(
            VideoObjectLayerHeader, 0, ConfigData, SequenceHeader.Length + VisualObjectHeader.Length,
            VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Copies the pending packets into one buffer, optionally prefixed by ConfigData. The copy
    /// joins the separately stored segments into one contiguous frame buffer.
    /// </summary>
    private IReferencedBytes GetUndecodedRefBytes(bool includeSpec)
    {
        // With a 37-byte ConfigData and pending units of 100 and 50 bytes, an I-frame gets 187
        // bytes and a P-frame gets 150.
        var length = 0;
        if (includeSpec)
        {
            length += ConfigData.Length;
        }

        foreach (var item in PendingPackets)
        {
            length += item.Length;
        }

        byte[] frameData = null;
        frameData = new byte[length];
        var dstOffset = 0;
        if (includeSpec)
        {
            Buffer.BlockCopy(ConfigData, 0, frameData, dstOffset, ConfigData.Length);
            dstOffset += ConfigData.Length;
        }

        foreach (var item in PendingPackets)
        {
            Buffer.BlockCopy(item.Data, item.Offset, frameData, dstOffset, item.Length);
            dstOffset += item.Length;
        }

        return BytesMemoryManager.CreateReferencedBytesFrom(frameData);
    }

    public void ProcessPayload(byte[] data, int offset, int length, Guid cameraId, ref long referencedFrameId)
    {
        var rawMpeg4Frame = ParseFrame(data, offset, length, cameraId, ref referencedFrameId);
        // Header units, and units that only add to the pending frame, produce null, so nothing is
        // raised for them.
        if (rawMpeg4Frame != null)
        {
            FrameReceived(rawMpeg4Frame);
        }
    }

    protected RawMPEG4Frame ParseFrame(
        byte[] buf, int pos, int cbBuffer, Guid cameraId, ref long referencedFrameId)
    {
        RawMPEG4Frame result = null;
        if (buf == null)
        {
            return null;
        }

        if (cbBuffer < 4)
        {
            return result;
        }

        // Slices that extend past the end of buf are ignored, as are units shorter than the four
        // bytes needed to read the type.
        if (buf.Length - pos < cbBuffer)
        {
            return result;
        }

        var value = buf[3 + pos] & 0xFF;
        switch (value)
        {
            case 176:
            case 181:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
            {
                var headerChanged = false;
                if (value == 176)
                {
                    // A header is replaced only when its bytes differ from the cached copy, so a
                    // repeated identical header leaves ConfigData untouched; copying the bytes
                    // keeps the cache independent of the caller's array.
                    if (!ByteSearch.RangeEquals(SequenceHeader,
                        0,
                        (SequenceHeader == null) ? 0 : SequenceHeader.Length,
                        buf,
                        pos,
                        cbBuffer))
                    {
                        SequenceHeader = new byte[cbBuffer];
                        Array.Copy(buf, pos, SequenceHeader, 0, cbBuffer);
                        headerChanged = true;
                    }
                }
                else
                {
                    if (value == 181)
                    {
                        if (!ByteSearch.RangeEquals(VisualObjectHeader,
                            0,
                            (VisualObjectHeader == null) ? 0 : VisualObjectHeader.Length,
                            buf,
                            pos,
                            cbBuffer))
                        {
                            VisualObjectHeader = new byte[cbBuffer];
                            Array.Copy(buf, pos, VisualObjectHeader, 0, cbBuffer);
                            headerChanged = true;
                        }
                    }
                    else if (!ByteSearch.RangeEquals(VideoObjectLayerHeader,
                               0,
                               (VideoObjectLayerHeader == null) ? 0 : VideoObjectLayerHeader.Length,
                               buf,
                               pos,
                               cbBuffer))
                    {
                        VideoObjectLayerHeader = new byte[cbBuffer];
                        Array.Copy(buf, pos, VideoObjectLayerHeader, 0, cbBuffer);
                        headerChanged = true;
                    }
                }

                // ConfigData is rebuilt only after a change, and only once all three headers are
                // non-empty; until then it stays null or keeps its previous contents.
                if (headerChanged && (SequenceHeader != null) && (VisualObjectHeader != null) &&
                    (VideoObjectLayerHeader != null) && (SequenceHeader.Length != 0) &&
                    (VisualObjectHeader.Length != 0) && (VideoObjectLayerHeader.Length != 0))
                {
                    PreprocessRecord();
                }

                break;
            }
            default:
            {
                // Without ConfigData no frame can be built, so picture units that arrive before
                // the first complete header set are dropped.
                if (ConfigData == null)
                {
                    return result;
                }

                // Units are copied because PendingPackets holds them across later calls; units
                // other than 182 simply accumulate here until a 182 unit arrives.
                var unitCopy = new byte[cbBuffer];
                Array.Copy(buf, pos, unitCopy, 0, cbBuffer);
                PendingPackets.Add(new ByteSearch.ByteSegment(unitCopy, 0, cbBuffer));
                switch (value)
                {
                    case 182:
                    {
                        if (cbBuffer < 5)
                        {
                            return result;
                        }

                        // The top two bits give the coding type: a fifth byte of 0x45 gives 1, a
                        // P-frame, and 0x00 to 0x3F give 0, an I-frame.
                        var codingType = buf[4 + pos] >> 6;
                        switch (codingType)
                        {
                            case 0:
                            {
                                var rawMPEG4IFrame = new RawMPEG4IFrame();
                                // The I-frame data starts with ConfigData, which HandleMPEG4IFrame
                                // also attaches as SpecInitData.
                                rawMPEG4IFrame.UndecodedRefData = GetUndecodedRefBytes(true);
                                result = HandleMPEG4IFrame(rawMPEG4IFrame);
                                AwaitingKeyFrame = false;
                                break;
                            }
                            case 1:
                            {
                                if (!AwaitingKeyFrame)
                                {
                                    var frame = new RawMPEG4PFrame();
                                    frame.UndecodedRefData = GetUndecodedRefBytes(false);
                                    result = ValidateGovSize(frame);
                                }
                                else
                                {
                                    // P-frames that arrive before the first I-frame are dropped
                                    // together with their pending units.
                                    PendingPackets.Clear();
                                }

                                break;
                            }
                            default:
                                // Coding types 2 and 3 throw after clearing the pending units, so
                                // the next frame starts from an empty list.
                                if (codingType == 2)
                                {
                                    PendingPackets.Clear();
                                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                                }

                                PendingPackets.Clear();
                                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                        }

                        // After an I-frame or P-frame, the pending units are cleared so the next
                        // frame starts empty.
                        PendingPackets.Clear();
                        break;
                    }
                }

                break;
            }
        }

        return result;
    }

    protected RawMPEG4IFrame HandleMPEG4IFrame(RawMPEG4IFrame frame)
    {
        // The GOV counter restarts at each I-frame, and SpecInitData refers to the current
        // ConfigData array.
        GovFrameCount = 0L;
        frame.SpecInitData = ConfigData;
        return frame;
    }

    protected RawMPEG4PFrame ValidateGovSize(RawMPEG4PFrame frame)
    {
        // The counter counts P-frames since the last I-frame; with a MaxGovSize of 30, the 31st
        // P-frame throws and its data is dropped.
        if (++GovFrameCount > CameraSettings.MaxGovSize)
        {
            PendingPackets.Clear();
            throw new ApplicationException(
                "Слишком большой размер GOV (более " +
                CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }

    /// <summary>
    /// Signature of FrameReceived, which gets each completed I-frame or P-frame.
    /// </summary>
    public delegate void FrameHandler(RawMPEG4Frame frame);
}
