/*
 * Converts a batch of raw frames to a flat unmanaged buffer and back. SerializeTo writes a
 * FrameBatchHeader and then, per frame, a RawFrameHeader, the additional data and the undecoded
 * body, and GetSerializationSize computes the same total so the caller can size the buffer first.
 * Deserialize walks that layout, creates a frame of the recorded encoding for each entry, and
 * copies each body into memory from the injected IBytesMemoryManager. It links each frame to the
 * one read before it, using instance state that persists between calls. Bad lengths or formats
 * raise RawFrameSerializerException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Gardalor;
using QuabeTec.DecodingServer.Common.Serializing;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

internal class RawFrameSerializer
{
    private readonly IBytesMemoryManager bytesMemoryManager;
    private readonly BackwardCompatibilityStructureDeserializer<FrameBatchHeader> frameHeaderDeserializer =
        new BackwardCompatibilityStructureDeserializer<FrameBatchHeader>();

    private readonly BackwardCompatibilityStructureDeserializer<RawFrameHeader> rawFrameHeaderDeserializer =
        new BackwardCompatibilityStructureDeserializer<RawFrameHeader>();

    /// <summary>
    /// Id of the last frame this instance deserialized, kept across Deserialize calls so a
    /// dependent frame can be linked to its predecessor even when they arrive in separate batches.
    /// One instance should therefore read a single stream in order.
    /// </summary>
    private FrameId prevFrameId;

    public int BatchHeaderSize => Marshal.SizeOf(typeof(FrameBatchHeader));

    public int FrameHeaderSize => Marshal.SizeOf(typeof(RawFrameHeader));

    public RawFrameSerializer(IBytesMemoryManager bytesMemoryManager)
    {
        if (bytesMemoryManager == null) throw new ArgumentNullException(nameof(bytesMemoryManager));

        this.bytesMemoryManager = bytesMemoryManager;
    }

    /// <summary>
    /// The buffer should hold GetSerializationSize(frameRef) bytes. Each frame gets a view over the
    /// remaining space, and pointer and length move forward by what that frame used, so frames lie
    /// back to back. A frame that does not fit throws after earlier frames are already written.
    /// </summary>
    public void SerializeTo(FrameRef frameRef, IUnsafeBytes unsafeBytes)
    {
        if (frameRef == null) throw new ArgumentNullException(nameof(frameRef));
        if (unsafeBytes == null) throw new ArgumentNullException(nameof(unsafeBytes));

        var ptr = unsafeBytes.Ptr;
        var length = unsafeBytes.Length;

        var frameHeader = new FrameBatchHeader(frameRef.FrameWithDepends.Length, frameRef.SrcId);
        Marshal.StructureToPtr(frameHeader, ptr, true);
        ptr += frameHeader.SerializableHeaderSize;
        length -= frameHeader.SerializableHeaderSize;

        foreach (var rawFrameWrapper in frameRef.FrameWithDepends)
        {
            using (var rawFrameWrapperBytes = new UnsafeBytes(ptr, length))
            {
                var serializedWrapperBytes = SerializeRawFrameWrapper(rawFrameWrapper, rawFrameWrapperBytes);
                ptr += serializedWrapperBytes;
                length -= serializedWrapperBytes;
            }
        }
    }

    /// <summary>
    /// Adds the batch header and, per frame, header, additional data and body, matching what
    /// SerializeRawFrameWrapper returns. For example, two frames with 0 and 16 bytes of additional
    /// data and bodies of 1000 and 200 bytes need BatchHeaderSize + 2 * FrameHeaderSize + 1216.
    /// GetAdditionalData is called again during serialization, so its length must not change in
    /// between.
    /// </summary>
    public int GetSerializationSize(FrameRef frameRef)
    {
        var size = BatchHeaderSize;
        foreach (var frame in frameRef.FrameWithDepends)
        {
            var additionalDataSize = frame.GetAdditionalData()?.Length ?? 0;
            size += FrameHeaderSize + additionalDataSize + frame.UndecodedRefData.Length;
        }
        return size;
    }

    /// <summary>
    /// Any InvalidDataException raised in the block is rewrapped as RawFrameSerializerException.
    /// RawFrameSerializerExceptions from the checks pass through unwrapped.
    /// </summary>
    public FrameRef Deserialize(IUnsafeBytes unsafeBytes)
    {
        if (unsafeBytes == null) throw new ArgumentNullException(nameof(unsafeBytes));
        try
        {
            var length = unsafeBytes.Length;
            var ptr = unsafeBytes.Ptr;
            var frameHeader = frameHeaderDeserializer.Deserialize(ref ptr, ref length);

            // Every frame takes at least one byte, so a count above the remaining length cannot be
            // valid. Rejecting it also avoids a huge allocation, for example a count of 1,000,000
            // with 500 bytes left.
            if (frameHeader.FrameCount < 0 || frameHeader.FrameCount > length)
                throw new RawFrameSerializerException("Некорректное количество кадров в заголовке");

            var frameWrappers = new RawFrameWrapper[frameHeader.FrameCount];
            for (int i = 0; i < frameHeader.FrameCount; i++)
            {
                RawFrameWrapper frameWrapper;
                using (var frameWrapperBytes = new UnsafeBytes(ptr, length))
                {
                    var deserializedWrapperBytes = DeserializeRawFrameWrapper(frameWrapperBytes, out frameWrapper);
                    ptr += deserializedWrapperBytes;
                    length -= deserializedWrapperBytes;
                }
                frameWrappers[i] = frameWrapper;
            }

            var frameRef = new FrameRef(frameWrappers, frameHeader.SourceId);
            // References are added only after the whole batch parsed, so a failed batch adds none.
            // The cast succeeds only if bytesMemoryManager.CreateReferencedBytes, which supplied
            // every body buffer, returns a ByteArrayReference; otherwise an InvalidCastException
            // escapes the catch below.
            foreach (var rawFrameWrapper in frameWrappers)
                ((ByteArrayReference)rawFrameWrapper.UndecodedRefData).AddRef(1);

            return frameRef;
        }
        catch (InvalidDataException e)
        {
            throw new RawFrameSerializerException("Ошибка при десериализации заголовка", e);
        }
    }

    /// <summary>
    /// Allocates a buffer of the header's body size and copies the returned buffer's Length bytes
    /// from ptr. The caller has already checked that the remaining input covers UndecodedDataSize.
    /// </summary>
    private void FillFrameWrapperUndecodedBytes(RawFrameHeader rawFrameHeader, IntPtr ptr, RawFrameWrapper frameWrapper)
    {
        var frameBytes = bytesMemoryManager.CreateReferencedBytes(rawFrameHeader.UndecodedDataSize);
        Marshal.Copy(ptr, frameBytes.Buffer, frameBytes.Offset, frameBytes.Length);
        frameWrapper.UndecodedRefData = frameBytes;
    }

    private void FillFrameWrapperFields(RawFrameWrapper frameWrapper, RawFrameHeader rawFrameHeader)
    {
        frameWrapper.Id.SeqId = rawFrameHeader.SeqId;
        frameWrapper.Id.NumInSeq = rawFrameHeader.NumInSeq;
        frameWrapper.TimeStamp = rawFrameHeader.TimeStamp;
        frameWrapper.ReceivedTime = rawFrameHeader.ReceivedTime;
        frameWrapper.DependenciesCount = rawFrameHeader.DependenciesCount;
        // A frame is linked only when it has dependencies and directly follows the previous frame
        // in the same sequence. With prevFrameId (S, 41), a frame (S, 42) with DependenciesCount 1
        // gets PrevFrameId (S, 41), while (S, 44), or a frame of another sequence, does not.
        if (frameWrapper.DependenciesCount > 0 && prevFrameId.SeqId == frameWrapper.Id.SeqId &&
            prevFrameId.NumInSeq + 1 == frameWrapper.Id.NumInSeq)
        {
            frameWrapper.PrevFrameId = prevFrameId;
        }
        // Updated for every frame, linked or not, so each frame is compared with the one read just
        // before it.
        prevFrameId = frameWrapper.Id;
    }

    private int SerializeRawFrameWrapper(RawFrameWrapper rawFrameWrapper, IUnsafeBytes unsafeBytes)
    {
        var additionalData = rawFrameWrapper.GetAdditionalData();
        var additionalDataSize = additionalData?.Length ?? 0;
        var header = new RawFrameHeader(rawFrameWrapper, additionalDataSize);
        var totalSize = header.SerializableHeaderSize + additionalDataSize + rawFrameWrapper.UndecodedRefData.Length;

        // The whole frame is checked before anything is written, so a frame that does not fit
        // leaves its part of the buffer untouched.
        if (unsafeBytes.Length < totalSize)
            throw new RawFrameSerializerException("Недостаточный размер результирующего буфера");

        var ptr = unsafeBytes.Ptr;
        BinaryStructureCopier.Write(header, ptr);
        ptr += header.SerializableHeaderSize;
        if (additionalData != null)
        {
            Marshal.Copy(additionalData, 0, ptr, additionalDataSize);
            ptr += additionalData.Length;
        }

        Marshal.Copy(rawFrameWrapper.UndecodedRefData.Buffer, 
            rawFrameWrapper.UndecodedRefData.Offset, 
            ptr, 
            rawFrameWrapper.UndecodedRefData.Length);

        return totalSize;
    }

    /// <summary>
    /// Reads header, then AdditionalDataSize bytes, then UndecodedDataSize bytes. Negative sizes,
    /// and sizes beyond the remaining input, are rejected before any copy from ptr.
    /// </summary>
    private int DeserializeRawFrameWrapper(IUnsafeBytes unsafeBytes, out RawFrameWrapper rawFrameWrapper)
    {
        var ptr = unsafeBytes.Ptr;
        var length = unsafeBytes.Length;
        var header = rawFrameHeaderDeserializer.Deserialize(ref ptr, ref length);
        if (header.AdditionalDataSize < 0 || header.UndecodedDataSize < 0)
            throw new RawFrameSerializerException("Некорректный размер данных кадра");

        var rawFrame = CreateRawFrameFromFrameFormat(header.EncodingFormat);
        rawFrameWrapper = RawFrameWrapper.CreateFromRawFrame(rawFrame);

        if (header.AdditionalDataSize != 0)
        {
            if (header.AdditionalDataSize > length)
                throw new RawFrameSerializerException("Недостаточное количество данных для дополнительных полей кадра");

            length -= header.AdditionalDataSize;
            var additionalData = new byte[header.AdditionalDataSize];
            Marshal.Copy(ptr, additionalData, 0, header.AdditionalDataSize);
            ptr += header.AdditionalDataSize;

            rawFrameWrapper.SetAdditionalData(additionalData);
            // This call may replace rawFrameWrapper with a new wrapper, which is why fields and
            // body are filled only afterwards, on the wrapper actually returned.
            NMJPEG_ConvertFrame_GOVNOFUNC(additionalData, ref rawFrameWrapper);
        }

        if (header.UndecodedDataSize > length)
            throw new RawFrameSerializerException("Недостаточное количество данных для тела кадра");

        FillFrameWrapperFields(rawFrameWrapper, header);
        FillFrameWrapperUndecodedBytes(header, ptr, rawFrameWrapper);
        // Bytes this frame consumed; the caller advances its own pointer by this amount, not by
        // the local ptr.
        return header.SerializableHeaderSize + header.AdditionalDataSize + header.UndecodedDataSize;
    }

    /// <summary>
    /// Returns a new, empty frame of the class matching the format. Values without a case throw, so
    /// a new format needs a case here before such frames can be read.
    /// </summary>
    internal static RawFrame CreateRawFrameFromFrameFormat(FrameEncodingFormats formatType)
    {
        switch (formatType)
        {
            case FrameEncodingFormats.MJPEG:
                return new Gardalor.Frames.Video.RawMJPEGFrame();
            case FrameEncodingFormats.MPEG4_I_FRAME:
                return new Gardalor.Frames.Video.RawMPEG4IFrame();
            case FrameEncodingFormats.MPEG4_P_FRAME:
                return new Gardalor.Frames.Video.RawMPEG4PFrame();
            case FrameEncodingFormats.H264_I_FRAME:
                return new Gardalor.Frames.Video.RawH264IFrame();
            case FrameEncodingFormats.H264_P_FRAME:
                return new Gardalor.Frames.Video.RawH264PFrame();
            case FrameEncodingFormats.H264_B_FRAME:
                return new Gardalor.Frames.Video.RawH264BFrame();
            case FrameEncodingFormats.HEVC_I_FRAME:
                return new Gardalor.Frames.Video.RawHevcIFrame();
            case FrameEncodingFormats.HEVC_P_FRAME:
                return new Gardalor.Frames.Video.RawHevcPFrame();
            case FrameEncodingFormats.HEVC_B_FRAME:
                return new Gardalor.Frames.Video.RawHevcBFrame();
            case FrameEncodingFormats.MX_PEG_I_FRAME:
                return new Gardalor.Frames.Video.RawMxPegIFrame();
            case FrameEncodingFormats.MX_PEG_P_FRAME:
                return new Gardalor.Frames.Video.RawMxPegPFrame();
            case FrameEncodingFormats.PCM:
                return new Gardalor.Frames.Sound.RawPCMFrame();
            case FrameEncodingFormats.IMA:
                return new Gardalor.Frames.Sound.RawIMAFrame();
            case FrameEncodingFormats.MPEG_AUDIO:
                return new Gardalor.Frames.Sound.RawMPEGAudioFrame();
            case FrameEncodingFormats.MS_ADPCM:
                return new Gardalor.Frames.Sound.RawMSADPCMFrame();
            case FrameEncodingFormats.G711_A:
                return new Gardalor.Frames.Sound.RawG711AFrame();
            case FrameEncodingFormats.G711_U:
                return new Gardalor.Frames.Sound.RawG711UFrame();
            case FrameEncodingFormats.G722_1:
                return new Gardalor.Frames.Sound.RawG7221Frame();
            case FrameEncodingFormats.G726:
                return new Gardalor.Frames.Sound.RawG726Frame();
            case FrameEncodingFormats.G729_A:
                return new Gardalor.Frames.Sound.RawG729AFrame();
            case FrameEncodingFormats.AMR_NB:
                return new Gardalor.Frames.Sound.RawGSMAMRFrame();
            case FrameEncodingFormats.AAC:
                return new Gardalor.Frames.Sound.RawAACFrame();
            case FrameEncodingFormats.RTP_AAC:
                return new Gardalor.Frames.Sound.RawRTPAACFrame();
            default:
                throw new RawFrameSerializerException("Неподдержимваемый тип кадра");
        }
    }

    /// <summary>
    /// When the created frame is an MJPEG frame whose IsNMjpegFrame is true, the caller's wrapper
    /// is replaced by one around a RawNMJPEGFrame sharing the same UndecodedRefData. The additional
    /// data is then attached again to the new wrapper; otherwise the wrapper stays as it is.
    /// </summary>
    private void NMJPEG_ConvertFrame_GOVNOFUNC(byte[] additionalData, ref RawFrameWrapper rawFrame)
    {
        if (rawFrame.Frame is Gardalor.Frames.Video.RawMJPEGFrame mjpegFrame && mjpegFrame.IsNMjpegFrame)
        {
            rawFrame = RawFrameWrapper.CreateFromRawFrame(new Gardalor.Frames.Video.RawNMJPEGFrame
            {
                UndecodedRefData = mjpegFrame.UndecodedRefData,
            });
            if (additionalData != null)
                rawFrame.SetAdditionalData(additionalData);
        }
    }
}
