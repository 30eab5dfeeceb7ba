/*
 * Turns raw received frames into decodable frames, and joins or splits sound frames of equal size.
 * CompileFrame tests the raw payload against a fixed chain of types. Video goes to the video
 * compiler, each audio type to its frame class with the fields that codec needs, and RTP AAC is
 * parsed first. Packetize copies equal-length sound frames into one frame of the first frame's
 * type. Depacketize cuts a frame into PortionLength pieces. Both copy bytes into new arrays
 * instead of sharing the source buffers.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;

public abstract class FrameFactory
{
    /// <summary>
    /// Returns null for a null input or for a payload that matches no branch; in that case the init
    /// and stamping steps are skipped.
    /// </summary>
    public static DecodableFrame CompileFrame(RawFrameWrapper rawFrame, Guid srcId, DateTime receivedTime)
    {
        DecodableFrame frame = null;
        if (rawFrame == null)
            return null;
        // Video is tested on the wrapper before any audio payload type, so a video frame never
        // reaches the sound branches.
        if (rawFrame.IsMjpeg() || rawFrame.IsVideoCodecWithDependencies())
            frame = VideoFrameCompiler.CompileVideoFrame(rawFrame);
        else if (rawFrame.Frame is RawPCMFrame)
        {
            RawPCMFrame rawSoundFrame = (RawPCMFrame)rawFrame.Frame;
            frame = new PCMFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond, rawSoundFrame.BitsPerSample, rawSoundFrame.Channels, rawSoundFrame.BitOrder);
        }
        else if (rawFrame.Frame is RawIMAFrame)
        {
            RawIMAFrame rawSoundFrame = (RawIMAFrame)rawFrame.Frame;
            frame = new IMAFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond, rawSoundFrame.BitsPerSample, rawSoundFrame.Channels, rawSoundFrame.BitOrder);
        }
        else if (rawFrame.Frame is RawMPEGAudioFrame)
        {
            frame = new MpegAudioFrame(((RawMPEGAudioFrame)rawFrame.Frame).UndecodedRefData);
        }
        else if (rawFrame.Frame is RawMSADPCMFrame)
        {
            RawMSADPCMFrame rawSoundFrame = (RawMSADPCMFrame)rawFrame.Frame;
            frame = new MSADPCMFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond, rawSoundFrame.Channels, rawSoundFrame.BitsPerSample);
        }
        else if (rawFrame.Frame is RawG711AFrameEx)
        {
            RawG711AFrameEx rawSoundFrame = (RawG711AFrameEx)rawFrame.Frame;
            frame = new G711AFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond);
        }
        else if (rawFrame.Frame is RawG711AFrame)
        {
            RawG711AFrame rawSoundFrame = (RawG711AFrame)rawFrame.Frame;
            frame = new G711AFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond);
        }
        else if (rawFrame.Frame is RawG711UFrameEx)
        {
            RawG711UFrameEx rawSoundFrame = (RawG711UFrameEx)rawFrame.Frame;
            frame = new G711UFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond);
        }
        else if (rawFrame.Frame is RawG711UFrame)
        {
            RawG711UFrame rawSoundFrame = (RawG711UFrame)rawFrame.Frame;
            frame = new G711UFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond);
        }
        else if (rawFrame.Frame is RawG7221Frame)
        {
            RawG7221Frame rawSoundFrame = (RawG7221Frame)rawFrame.Frame;
            frame = new G7221Frame(rawSoundFrame.UndecodedRefData, rawSoundFrame.SamplesPerSecond, rawSoundFrame.Bitrate);
        }
        else if (rawFrame.Frame is RawG726Frame)
        {
            RawG726Frame rawSoundFrame = (RawG726Frame)rawFrame.Frame;
            frame = new G726Frame(rawSoundFrame.UndecodedRefData, rawSoundFrame.Bitrate, rawSoundFrame.BitOrder, rawSoundFrame.SamplesPerSecond);
        }
        else if (rawFrame.Frame is RawG729AFrame)
        {
            RawG729AFrame rawSoundFrame = (RawG729AFrame)rawFrame.Frame;
            frame = new G729AFrame(rawSoundFrame.UndecodedRefData);
        }
        else if (rawFrame.Frame is RawGSMAMRFrame)
        {
            RawGSMAMRFrame rawSoundFrame = (RawGSMAMRFrame)rawFrame.Frame;
            frame = new GSMAMRFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.Bitrate);
        }
        else if (rawFrame.Frame is RawAACFrame)
        {
            RawAACFrame rawSoundFrame = (RawAACFrame)rawFrame.Frame;
            frame = new AACFrame(rawSoundFrame.UndecodedRefData, rawSoundFrame.Profile, rawSoundFrame.SampleRate, rawSoundFrame.BitsPerSample, rawSoundFrame.Channels, rawSoundFrame.Tag);
        }
        else if (rawFrame.Frame is RawRTPAACFrame)
        {
            frame = CompileRTPAACFrame(rawFrame.Frame as RawRTPAACFrame);
        }
        if (frame != null)
        {
            // ReceivedTime and SourceId are assigned after InitFromRawFrame, so the arguments
            // overwrite any value it sets for them.
            frame.InitFromRawFrame(rawFrame);
            frame.ReceivedTime = receivedTime;
            frame.SourceId = srcId;
        }
        return frame;
    }
    /// <summary>
    /// Returns null when the input is null or when the RTP payload fails to parse; CompileFrame
    /// then returns null as well.
    /// </summary>
    private static DecodableFrame CompileRTPAACFrame(RawRTPAACFrame rawFrame)
    {
        if (rawFrame == null)
            return null;
        AACFormat format = new AACFormat();
        AACSDPFields decSDPfields = new AACSDPFields();
        // Profile, sample rate, bit depth and channels come from the decoded Config and not from
        // fields of the raw frame.
        AACDecoder.ConfigToAACFormat(format, rawFrame.Config);
        // The three SDP length fields are copied as they are, because the RTP parser uses them to
        // split the payload.
        decSDPfields.indexDeltaLength = rawFrame.IndexDeltaLength;
        decSDPfields.indexLength = rawFrame.IndexLength;
        decSDPfields.sizeLength = rawFrame.SizeLength;
        DecodableFrame frame = null;
        IReferencedBytes decodedData;
        if (AACDecoder.ParseRTPFrame(rawFrame.UndecodedRefData, out decodedData, decSDPfields))
        {
            frame = new AACFrame(decodedData, format.profile, format.samplerate, format.bitspersample, format.channels, rawFrame.Bitrate);
        }
        return frame;
    }
    /// <summary>
    /// Returns null when the list is null or empty, when any frame's bytes are null or differ in
    /// length from the first, or when the first frame's type is not in the chain below. Only the
    /// lengths of the other frames are checked; the format comes from the first frame alone. For
    /// example, three frames of 160 bytes give a 480-byte buffer, with frame i copied to offset 160
    /// * i.
    /// </summary>
    public static SoundFrame Packetize(List<SoundFrame> soundFrames)
    {
        if (soundFrames == null || soundFrames.Count < 1 || soundFrames[0].Bytes == null)
            return null;

        SoundFrame packFrame = null;
        // length is the stride for each frame in the combined buffer, and allLength is the running
        // total of all frame sizes.
        int length = soundFrames[0].Bytes.Length;
        int allLength = soundFrames[0].Bytes.Length;
        for (int i = 1; i < soundFrames.Count; i++)
        {
            // The check compares each frame's length against the first frame's length, so every
            // copy stays in bounds.
            if (soundFrames[i].Bytes == null || length != soundFrames[i].Bytes.Length)
                return null;
            allLength += soundFrames[i].Bytes.Length;
        }


        // A new array is allocated, so the packed frame does not share memory with the source
        // frames.
        IReferencedBytes data = ByteArrayFactory.Create(new byte[allLength]);
        for (int i = 0; i < soundFrames.Count; i++)
        {
            // Offsets are added on both sides because each byte segment starts at its Offset
            // within its Buffer, not at index zero.
            Buffer.BlockCopy(soundFrames[i].Bytes.Buffer, soundFrames[i].Bytes.Offset, data.Buffer, data.Offset + length * i, length);
        }

        // The type is tested on the first frame only, and the first match wins; an MpegAudioFrame,
        // or any type not listed, leaves packFrame null.
        if (soundFrames[0] is PCMFrame)
            packFrame = new PCMFrame(data, soundFrames[0].SamplesPerSecond, soundFrames[0].BitsPerSample, soundFrames[0].Channels, (soundFrames[0] as PCMFrame).BitOrder);
        else if (soundFrames[0] is IMAFrame)
            packFrame = new IMAFrame(data, soundFrames[0].SamplesPerSecond, soundFrames[0].BitsPerSample, soundFrames[0].Channels, (soundFrames[0] as IMAFrame).BitOrder);
        else if (soundFrames[0] is MSADPCMFrame)
            packFrame = new MSADPCMFrame(data, soundFrames[0].SamplesPerSecond, soundFrames[0].Channels, soundFrames[0].BitsPerSample);
        else if (soundFrames[0] is G711AFrame)
            packFrame = new G711AFrame(data, soundFrames[0].SamplesPerSecond);
        else if (soundFrames[0] is G711UFrame)
            packFrame = new G711UFrame(data, soundFrames[0].SamplesPerSecond);
        else if (soundFrames[0] is G7221Frame)
            packFrame = new G7221Frame(data, soundFrames[0].SamplesPerSecond, soundFrames[0].Bitrate);
        else if (soundFrames[0] is G726Frame)
            packFrame = new G726Frame(data, soundFrames[0].Bitrate, (soundFrames[0] as G726Frame).BitOrder);
        else if (soundFrames[0] is G729AFrame)
            packFrame = new G729AFrame(data);
        else if (soundFrames[0] is GSMAMRFrame)
            packFrame = new GSMAMRFrame(data, soundFrames[0].Bitrate);
        else if (soundFrames[0] is AACFrame)
            packFrame = new AACFrame(data, (soundFrames[0] as AACFrame).Profile, soundFrames[0].SamplesPerSecond, soundFrames[0].BitsPerSample, soundFrames[0].Channels, soundFrames[0].Bitrate);
        return packFrame;
    }
    /// <summary>
    /// Returns an empty list, never null, when the frame or its bytes are null or when
    /// PortionLength is below 1. The piece count uses integer division, so trailing bytes that do
    /// not fill a portion are not copied. For example, 500 bytes with PortionLength 160 give 3
    /// frames, and the last 20 bytes are dropped. A frame shorter than one portion gives an empty
    /// list.
    /// </summary>
    public static List<SoundFrame> Depacketize(SoundFrame soundFrame)
    {
        List<SoundFrame> sFrames = new List<SoundFrame>();
        if (soundFrame == null || soundFrame.Bytes == null || soundFrame.PortionLength < 1)
            return sFrames;
        int portionCount = soundFrame.Bytes.Length / soundFrame.PortionLength;
        for (int i = 0; i < portionCount; i++)
        {
            SoundFrame newSFrame = null;
            // Each piece gets its own array of exactly PortionLength bytes, so the pieces stay
            // independent of the source and of each other.
            IReferencedBytes refData = ByteArrayFactory.Create(new byte[soundFrame.PortionLength]);
            Buffer.BlockCopy(soundFrame.Bytes.Buffer, soundFrame.Bytes.Offset + i * soundFrame.PortionLength, refData.Buffer, refData.Offset, refData.Length);

            // The pieces are rebuilt with the same type chain and the same format fields as in
            // Packetize, copied from the source frame.
            if (soundFrame is PCMFrame)
                newSFrame = new PCMFrame(refData, soundFrame.SamplesPerSecond, soundFrame.BitsPerSample, soundFrame.Channels, (soundFrame as PCMFrame).BitOrder);
            else if (soundFrame is IMAFrame)
                newSFrame = new IMAFrame(refData, soundFrame.SamplesPerSecond, soundFrame.BitsPerSample, soundFrame.Channels, (soundFrame as IMAFrame).BitOrder);
            else if (soundFrame is MSADPCMFrame)
                newSFrame = new MSADPCMFrame(refData, soundFrame.SamplesPerSecond, soundFrame.Channels, soundFrame.BitsPerSample);
            else if (soundFrame is G711AFrame)
                newSFrame = new G711AFrame(refData, soundFrame.SamplesPerSecond);
            else if (soundFrame is G711UFrame)
                newSFrame = new G711UFrame(refData, soundFrame.SamplesPerSecond);
            else if (soundFrame is G7221Frame)
                newSFrame = new G7221Frame(refData, soundFrame.SamplesPerSecond, soundFrame.Bitrate);
            else if (soundFrame is G726Frame)
                newSFrame = new G726Frame(refData, soundFrame.Bitrate, (soundFrame as G726Frame).BitOrder);
            else if (soundFrame is G729AFrame)
                newSFrame = new G729AFrame(refData);
            else if (soundFrame is GSMAMRFrame)
                newSFrame = new GSMAMRFrame(refData, soundFrame.Bitrate);
            else if (soundFrame is AACFrame)
                newSFrame = new AACFrame(refData, (soundFrame as AACFrame).Profile, soundFrame.SamplesPerSecond, soundFrame.BitsPerSample, soundFrame.Channels, soundFrame.Bitrate);
            sFrames.Add(newSFrame);
        }
        return sFrames;
    }
}
