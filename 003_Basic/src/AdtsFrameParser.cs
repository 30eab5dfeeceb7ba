/*
 * Turns a packet holding a bit-length-prefixed header section, followed by concatenated AAC
 * frames, into RawAACFrame objects tagged with stream parameters. ApplyDecoderConfig must run
 * first. It decodes the packed config into streamInfo and stores the field widths that ReadFrames
 * uses to split the header section into per-frame size and order fields. ReadFrames lays the
 * frames out back to back after the header section and sorts them by order. It drops slots that
 * fall outside the packet and strips any ADTS header it finds, updating streamInfo from it. Every
 * parsing step repositions the one shared BitReader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor.Frames.Sound;

public class AdtsFrameParser
{
    private readonly Gardalor.IBytesMemoryManager memoryManager;

    /// <summary>
    /// Bit widths of the per-frame size field, the first index field and the index-delta field.
    /// They stay zero until ApplyDecoderConfig runs, and while the size and index widths are both
    /// zero ReadFrames returns an empty list.
    /// </summary>
    private int sizeLength;

    private int indexLength;

    private int indexDeltaLength;

    /// <summary>
    /// Profile, rate, channels and tag copied into every frame. ReadAdtsHeader overwrites the first
    /// three, so values from one ADTS header carry into later frames and later calls.
    /// </summary>
    private AacStreamInfo streamInfo;

    /// <summary>
    /// Maps a 3-bit channel configuration to a channel count: 1 to 6 map to themselves, 7 maps to
    /// 8, and 0 maps to 0.
    /// </summary>
    private static readonly int[] ChannelCounts =
        new int[] { 0, 1, 2, 3, 4, 5, 6, 8, 0, 0, 0, 0, 0, 0, 0, 0 };

    /// <summary>
    /// Indexed by a 4-bit sampling-frequency index, where indexes 13 to 15 give 0; GetSampleRate
    /// treats index 15 as an escape to an explicit rate.
    /// </summary>
    private static readonly int[] SampleRates =
        new int[]
        {
            96000,
            88200,
            64000,
            48000,
            44100,
            32000,
            24000,
            22050,
            16000,
            12000,
            11025,
            8000,
            7350,
            0,
            0,
            0
        };

    /// <summary>
    /// The first two bytes hold the header-section length in bits, so a packet of two bytes or
    /// fewer carries no frames.
    /// </summary>
    private const int MinPacketLength = 2;

    private readonly BitReader bitReader =
        new BitReader(new IdentityBitSource());

    public AdtsFrameParser(Gardalor.IBytesMemoryManager memoryManager)
    {
        this.memoryManager = memoryManager;
    }

    public void ApplyDecoderConfig(DecoderConfig config)
    {
        // The tag is set after parsing because ParseStreamInfo returns a new struct without it.
        this.streamInfo = this.ParseStreamInfo(
                config.Config);
        this.streamInfo.Tag =
                config.Tag;
        this.sizeLength = config.SizeLength;
        this.indexLength = config.IndexLength;
        this.indexDeltaLength = config.IndexDeltaLength;
    }

    public List<RawAACFrame> ReadFrames(byte[] buffer, int offset, int length)
    {
        List<RawAACFrame> frames = new List<RawAACFrame>();
        if (length <= MinPacketLength)
        {
            return frames;
        }

        var packetEnd = offset + length;
        // Big-endian 16-bit count of header bits, rounded up to whole bytes: 20 bits take 3 bytes.
        var headerBits = ((buffer[offset] << 8) | buffer[offset + 1]);
        var headerBytes = (headerBits + 7) / 8;
        var count = 0;
        // The first header holds size plus index bits and each later one holds size plus delta
        // bits. With widths 13, 3 and 3 and 32 header bits, 16 bits remain, giving 1 + 16/16 = 2
        // frames.
        var remainingBits = headerBits - (this.sizeLength +
                this.indexLength);
        if ((0 <= remainingBits) &&
                ((this.sizeLength + this.indexLength) > 0))
        {
            count = 1 + (remainingBits /
                        (this.sizeLength + this.indexDeltaLength));
        }

        if (count <= 0)
        {
            return frames;
        }

        this.bitReader.Buffer = buffer;
        // Header fields start right after the two length bytes.
        this.bitReader.Offset = (offset + 2);
        this.bitReader.Count = length;
        this.bitReader.BitPosition = 0;
        FrameSlot[] slots =
                new FrameSlot[count];
        // Offsets are assigned in this wire order, before any sorting, so each frame starts where
        // the previous one ends.
        for (int i = 0; i < count;
                i++)
        {
            slots[i].ByteLength =
                    this.bitReader.ReadBits(
                            this.sizeLength);
            if (this.indexDeltaLength != 0)
            {
                slots[i].Order =
                        this.bitReader.ReadBits(
                                this.indexDeltaLength);
            }

            if (i == 0)
            {
                // The first frame starts after the length bytes and the padded header section:
                // offset 0 with 16 header bits puts it at 4.
                slots[i].Offset =
                        ((offset + 2) + headerBytes);
            }
            else
            {
                var previous = slots[
                        i - 1];
                slots[i].Offset =
                        (previous.Offset +
                        previous.ByteLength);
                // Order accumulates, so a delta field d gives the previous order plus d plus one;
                // zero deltas number the frames 0, 1, 2.
                slots[i].Order +=
                        (previous.Order + 1);
            }
        }

        if (count > 1)
        {
            // Sorting changes only the sequence of output frames, since each slot already carries
            // its own offset.
            Array.Sort(slots,
                    (x, y) => (x.Order - y.Order));
        }

        for (int i = 0; i < count;
                i++)
        {
            var frameLength = slots[
                    i].ByteLength;
            var frameOffset = slots[
                    i].Offset;
            // A slot is skipped when it starts before the header section, has a negative size, or
            // would run past the packet end.
            if ((frameOffset < (offset + 2)) || (frameLength < 0) ||
                    (frameLength > (packetEnd - frameOffset)))
            {
                continue;
            }

            int headerLength = 0;
            // Seven bytes is the shortest ADTS header. When one is found it is stripped, and its
            // fields replace streamInfo for this and later frames.
            if ((frameLength >= 7) && this.IsAdtsHeader(buffer, frameOffset))
            {
                this.ReadAdtsHeader(buffer, frameOffset,
                        out headerLength);
            }

            // A 9-byte header with CRC can exceed a frame of 7 or 8 bytes; such a frame is
            // skipped.
            if (headerLength > frameLength)
            {
                continue;
            }

            frames.Add(new RawAACFrame(this.memoryManager.CreateReferencedBytesFrom(buffer,
                    (frameOffset + headerLength),
                    (frameLength - headerLength)),
                    this.streamInfo.Profile,
                    this.streamInfo.SampleRate,
                    this.streamInfo.BitsPerSample,
                    this.streamInfo.ChannelConfig,
                    this.streamInfo.Tag));
        }

        return frames;
    }

    private bool IsAdtsHeader(byte[] buffer, int offset)
    {
        // Checks the 12 set sync bits and that the two layer bits (mask 0x06 of the second byte)
        // are zero.
        return (((buffer[offset] == 0xFF) && ((buffer[offset + 1] & 0xF0) == 0xF0)) && (((buffer[offset + 1] & 0x06) >> 1) == 0));
    }

    private void ReadAdtsHeader(byte[] buffer, int offset, out int headerLength)
    {
        this.bitReader.Buffer = buffer;
        this.bitReader.Offset = offset;
        this.bitReader.Count = 7;
        this.bitReader.BitPosition = 0;
        // These reads skip the sync word, the version bit and the layer bits.
        this.bitReader.ReadBits(12);
        this.bitReader.ReadBits(1);
        this.bitReader.ReadBits(2);
        var protectionAbsent = this.bitReader.ReadBits(1);
        // When the protection-absent bit is clear a 2-byte CRC follows, so the header is 9 bytes
        // instead of 7.
        headerLength = ((protectionAbsent == 1) ? 7 : 9);
        // The 2-bit ADTS profile is the object type minus one, so adding one gives the numbering
        // ParseStreamInfo uses.
        var profile = this.bitReader.ReadBits(2) + 1;
        this.streamInfo.Profile = (AACProfile)profile;
        var frequencyIndex = this.bitReader.ReadBits(4);
        this.streamInfo.SampleRate = SampleRates[frequencyIndex];
        // Skips the private bit before the 3-bit channel configuration.
        this.bitReader.ReadBits(1);
        var channelIndex = this.bitReader.ReadBits(3);
        this.streamInfo.ChannelConfig = ChannelCounts[channelIndex];
    }

    private AacStreamInfo ParseStreamInfo(int config)
    {
        // BitConverter yields bytes in machine order, and on a little-endian machine swapping the
        // two low bytes puts config's low 16 bits first in big-endian order. For 0x1210 the bytes
        // become 12 10 00 00, which, read most significant bit first, give object type 2,
        // frequency index 4 (44100) and channel configuration 2.
        var bytes = BitConverter.GetBytes(config);
        var first = bytes[0];
        bytes[0] = bytes[1];
        bytes[1] = first;
        this.bitReader.Buffer = bytes;
        this.bitReader.Offset = 0;
        this.bitReader.Count = bytes.Length;
        this.bitReader.BitPosition = 0;
        AudioSpecificConfig audioConfig = this.ReadAudioSpecificConfig(this.bitReader);
        // BitsPerSample is fixed at 16 and does not come from the parsed config.
        return new AacStreamInfo() {
          BitsPerSample = 16, ChannelConfig = this.GetChannelCount(audioConfig), Profile = (AACProfile)audioConfig.ObjectType, SampleRate = this.GetSampleRate(audioConfig)};
    }

    /// <summary>
    /// A 5-bit value of 31 escapes to 32 plus a 6-bit value: 31 followed by 3 gives 35.
    /// </summary>
    private int ReadObjectType(BitReader reader)
    {
        var objectType = reader.ReadBits(5);
        if (31 == objectType)
        {
            objectType = reader.ReadBits(6);
            objectType += 32;
        }

        return objectType;
    }

    private ProgramElementConfig ReadGaSpecificConfig(BitReader reader, int channelConfig)
    {
        // Reads two single-bit fields; 14 more bits follow only when the second one is nonzero.
        ProgramElementConfig element = new ProgramElementConfig()
        {
            LeadingCount = reader.ReadBit(),
            TrailingCount = reader.ReadBit()
        };
        if (0 != element.TrailingCount)
        {
            element.ExtraBits = reader.ReadBits(14);
        }

        element.ElementCount = reader.ReadBit();
        // A channel configuration of 0 adds 10 further bits, read as 4, 2 and 4.
        if (0 == channelConfig)
        {
            element.GaConfig.SectionCount = reader.ReadBits(4);
            element.GaConfig.ScaleFactorBands = reader.ReadBits(2);
            element.GaConfig.CoderFlags = reader.ReadBits(4);
        }

        return element;
    }

    private AudioSpecificConfig ReadAudioSpecificConfig(BitReader reader)
    {
        AudioSpecificConfig audioConfig = new AudioSpecificConfig() {
            ChannelConfig = 0, ExtensionSampleRate = 0,
                    ObjectType = this.ReadObjectType(reader),
                    FrequencyIndex = reader.ReadBits(4)
        };
        // Frequency index 15 means an explicit 24-bit rate follows.
        if (0xF == audioConfig.FrequencyIndex)
        {
            audioConfig.ExtensionSampleRate = reader.ReadBits(24);
        }

        audioConfig.ChannelConfig = reader.ReadBits(4);
        // A value of -1 marks SBR and PS as not signalled; only object types 5 and 29 set them to
        // 1.
        audioConfig.SbrFlag = -1;
        audioConfig.PsFlag = -1;
        audioConfig.ExtensionObjectType = 0;
        audioConfig.ExtensionFrequency = 0;
        audioConfig.ExtensionFrequencyIndex = 0;
        // Types 5 and 29 carry an extension rate index, escaped to 24 bits when it is 15, and then
        // the real object type, which replaces the one read first.
        if ((5 == audioConfig.ObjectType) || (29 == audioConfig.ObjectType))
        {
            audioConfig.ExtensionObjectType = 5;
            audioConfig.SbrFlag = 1;
            if (29 == audioConfig.ObjectType)
            {
                audioConfig.PsFlag = 1;
            }

            audioConfig.ExtensionFrequencyIndex = reader.ReadBits(4);
            if (0xF == audioConfig.ExtensionFrequencyIndex)
            {
                audioConfig.ExtensionFrequency = reader.ReadBits(24);
            }

            audioConfig.ObjectType = this.ReadObjectType(reader);
        }

        // Only these object types read the extra fields in ReadGaSpecificConfig; other types leave
        // ProgramElement at its default.
        switch (audioConfig.ObjectType)
        {
            case 1: 
            case 2: 
            case 3: 
            case 4: 
            case 6: 
            case 7: 
            case 22: 
                audioConfig.ProgramElement = this.ReadGaSpecificConfig(reader,
                        audioConfig.ChannelConfig);
                break;
            default: 
                break;
        }

        return audioConfig;
    }

    /// <summary>
    /// Same mapping as ChannelCounts: 7 means 8 channels, and 0 or 8 to 15 give 0.
    /// </summary>
    private int GetChannelCount(AudioSpecificConfig audioConfig)
    {
        switch (audioConfig.ChannelConfig)
        {
            case 1: 
            case 2: 
            case 3: 
            case 4: 
            case 5: 
            case 6: 
                return audioConfig.ChannelConfig;
            case 7: 
                return 8;
            default: 
                return 0;
        }
    }

    /// <summary>
    /// Index 15 returns the explicit 24-bit rate; indexes 13 and 14 give 0 from the table.
    /// </summary>
    private int GetSampleRate(AudioSpecificConfig audioConfig)
    {
        var explicitRate = audioConfig.ExtensionSampleRate;
        var frequencyIndex = audioConfig.FrequencyIndex;
        if (0xF != frequencyIndex)
        {
            return SampleRates[frequencyIndex];
        }

        return explicitRate;
    }

    private struct ProgramElementConfig
    {
        public int LeadingCount;

        public int TrailingCount;

        public int ExtraBits;

        public int ElementCount;

        public GaSpecificConfig GaConfig;
    }

    /// <summary>
    /// A frame's size in bytes, its cumulative order, and its absolute offset in the packet buffer.
    /// </summary>
    private struct FrameSlot
    {
        public int ByteLength;

        public int Order;

        public int Offset;
    }

    private struct AacStreamInfo
    {
        public AACProfile Profile;

        public int BitsPerSample;

        public int SampleRate;

        public int ChannelConfig;

        public int Tag;
    }

    private struct AudioSpecificConfig
    {
        public int SbrFlag;

        public int PsFlag;

        public int ObjectType;

        public int FrequencyIndex;

        public int ExtensionSampleRate;

        public int ChannelConfig;

        public int ExtensionObjectType;

        public int ExtensionFrequencyIndex;

        public int ExtensionFrequency;

        public ProgramElementConfig ProgramElement;
    }

    private struct GaSpecificConfig
    {
        public int SectionCount;

        public int ScaleFactorBands;

        public int CoderFlags;
    }
}
