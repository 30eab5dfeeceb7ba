/*
 * Splits one packet of AAC audio into raw frames and labels each frame with profile, sample rate,
 * bit depth, channel count and layout. Configure must run first: it parses the hex decoder
 * configuration into the shared frame header and stores the bit widths that Split uses to read
 * each frame's size and index fields. Split reads a two-byte bit count, decodes that many bits of
 * size and index fields into slots, sorts the slots by index, then cuts each frame out of the
 * buffer, stripping an embedded ADTS header when one is found. A single BitReader serves
 * configuration parsing, field reading and ADTS parsing, and each user repoints it at its own
 * buffer.
 */
using System;
using System.Collections.Generic;
using Gardalor.Frames.Sound;

public class AdtsFrameReader
{
    /// <summary>
    /// Creates the byte objects handed to each RawAACFrame from a slice of the packet buffer.
    /// </summary>
    private readonly Gardalor.IBytesMemoryManager _memoryManager;
    /// <summary>
    /// Bit widths used by Split: _sizeLength for each frame length and _indexDeltaLength for each
    /// frame's index field, while _indexLength only enters the frame-count formula.
    /// </summary>
    private int _sizeLength;
    private int _indexLength;
    private int _indexDeltaLength;
    /// <summary>
    /// Frame description copied into every frame Split emits; HandleADTS overwrites its profile,
    /// sample rate and channel count whenever a frame carries its own ADTS header, so later frames
    /// in the packet inherit those values.
    /// </summary>
    private AacFrameHeader _adtsInfo;

    /// <summary>
    /// Size in bytes of the big-endian field at the start of each packet that gives the bit length
    /// of the size/index section.
    /// </summary>
    private const int NHF_HEADER_SIZE = 2;

    #region AAC
    /// <summary>
    /// Shared bit reader; each user resets Buffer, Offset, Count and BitPosition before reading, so
    /// its uses must not interleave.
    /// </summary>
    private readonly BitReader _bitStreamParser = new BitReader(new IdentityBitSource());
    #endregion AAC

    public AdtsFrameReader(Gardalor.IBytesMemoryManager memoryManager)
    {
        _memoryManager = memoryManager;
    }

    /// <summary>
    /// Must run before Split; until then all widths are zero and Split returns an empty list.
    /// </summary>
    public void Configure(AacConfigCodec config)
    {
        // ParseConfigHex leaves the shared reader pointed at the config bytes; Split repoints it
        // before use.
        _adtsInfo = ParseConfigHex(config.DecoderConfig, _bitStreamParser);
        _adtsInfo.Layout = config.Bitrate;
        _sizeLength = config.SampleRate;
        _indexLength = config.Channels;
        _indexDeltaLength = config.FrameLength;
    }

    /// <summary>
    /// Split Adts stream to separate audio frames.
    /// </summary>
    public List<Gardalor.Frames.Sound.RawAACFrame> Split(byte[] data, int start, int dataSize)
    {
        List<Gardalor.Frames.Sound.RawAACFrame> result = new List<Gardalor.Frames.Sound.RawAACFrame>();

        // Packets no larger than the two-byte prefix hold no frames, so an empty list comes back.
        if (dataSize <= NHF_HEADER_SIZE)
            return result;

        // Big-endian count of bits in the size/index section that follows the prefix.
        int length = ((data[start] << 8) | data[start + 1]);

        // Rounds the bit count up to whole bytes because frame data starts after this padded
        // section, e.g. 29 bits occupy 4 bytes.
        int aacDataLength = (length + 7) / 8;

        int frames = 0;
        // The first entry takes _sizeLength+_indexLength bits and each further one
        // _sizeLength+_indexDeltaLength. Example: widths 13, 3 and 3 with a bit count of 32 leave
        // 16 bits, so 1 + 16/16 = 2 frames. A count smaller than one entry, or zero widths, yields
        // no frames.
        int testDataLEngth = length - (_sizeLength + _indexLength);

        if (testDataLEngth >= 0 && _sizeLength + _indexLength > 0)
        {
            frames = 1 + (testDataLEngth / (_sizeLength + _indexDeltaLength));
        }

        if (frames <= 0)
            return result;

        // Starts reading just past the prefix so the first ReadBits returns the first size field.
        _bitStreamParser.Buffer = data;
        _bitStreamParser.Offset = start + NHF_HEADER_SIZE;
        _bitStreamParser.Count = dataSize;
        _bitStreamParser.BitPosition = 0;

        // Exclusive end of this packet in data, used to reject frames that would run past it.
        int dataEnd = start + dataSize;

        SortableFrameSlot[] frameMetadatas = new SortableFrameSlot[frames];

        for (int i = 0; i < frames; i++)
        {
            //read length of current frame.
            frameMetadatas[i].Length = _bitStreamParser.ReadBits(_sizeLength);

            //read frame index, if present.
            if (_indexDeltaLength != 0)
                frameMetadatas[i].Index = _bitStreamParser.ReadBits(_indexDeltaLength);

            // Frames are stored back to back: the first begins after the prefix and the padded
            // size/index section, and each later one at the previous offset plus the previous
            // length.
            if (i == 0)
            {
                frameMetadatas[i].Offset = start + NHF_HEADER_SIZE + aacDataLength;
            }
            else
            {
                int i1 = i - 1;
                frameMetadatas[i].Offset = frameMetadatas[i1].Offset + frameMetadatas[i1].Length;

                // The field read for later frames is a delta; adding the previous index plus one
                // turns zero deltas into consecutive indexes 0, 1, 2 and so on.
                frameMetadatas[i].Index += frameMetadatas[i1].Index + 1;
            }
        }

        if (frames > 1)
        {
            // Orders output by reconstructed index rather than storage order; each slot carries
            // its own offset, so every frame still points at its own bytes.
            Array.Sort(frameMetadatas, (x, y) => x.Index - y.Index);
        }

        for (int i = 0; i < frames; i++)
        {
            int frameLength = frameMetadatas[i].Length;
            int offset = frameMetadatas[i].Offset;

            // Stops at the first slot whose length is negative or whose bytes fall outside the
            // packet; frames already added are still returned. Comparing against dataEnd -
            // frameLength avoids adding offset and length.
            if (frameLength < 0 || offset < start || offset > dataEnd - frameLength)
                break;

            int headerLength = 0;
            // A frame starting with an ADTS sync pattern has that header removed; fewer than 7
            // bytes cannot hold the shortest header, so processing stops there.
            if (frameLength >= 2 && NeedToSkipHeader(data, offset))
            {
                if (frameLength < 7)
                    break;

                // Reusing the bit reader here is possible only because every size and index field
                // was already copied into frameMetadatas.
                HandleADTS(data, offset, out headerLength);

                // A 9-byte header in a shorter frame leaves no payload, so processing stops.
                if (headerLength > frameLength)
                    break;
            }

            // Payload excludes any ADTS header, and metadata is taken from _adtsInfo as it stands
            // at this frame.
            result.Add(
                new Gardalor.Frames.Sound.RawAACFrame(
                    _memoryManager.CreateReferencedBytesFrom(data, offset + headerLength, frameLength - headerLength),
                    _adtsInfo.Profile,
                    _adtsInfo.SampleRate,
                    _adtsInfo.BitsPerSample,
                    _adtsInfo.ChannelCount,
                    _adtsInfo.Layout));
        }

        return result;
    }

    #region helpers_methods

    /// <summary>
    /// True when the first 12 bits are all ones (the ADTS sync word) and the 2-bit layer field is
    /// zero; the caller ensures two bytes are available.
    /// </summary>
    bool NeedToSkipHeader(byte[] data, int offset)
    {
        return data[offset] == 0xFF &&
                (data[offset + 1] & 0xF0) == 0xF0 &&
                (((data[offset + 1] & 0x06) >> 1) == 0x00);
    }

    void HandleADTS(byte[] data, int offset, out int headerLength)
    {
        _bitStreamParser.Buffer = data;
        _bitStreamParser.Offset = offset;
        _bitStreamParser.Count = 7;
        _bitStreamParser.BitPosition = 0;

        _bitStreamParser.ReadBits(12); // syncword
        _bitStreamParser.ReadBits(1); // 0 == MPEG-4, 1 == MPEG-2
        _bitStreamParser.ReadBits(2); // layer
        int protectionAbsent = _bitStreamParser.ReadBits(1);

        // protection_absent of 1 means no CRC and a 7-byte header; otherwise 2 CRC bytes follow,
        // giving 9.
        headerLength = protectionAbsent == 1 ? 7 : 9;

        // ADTS stores the profile as object type minus one, so 2 bits give object types 1 to 4.
        int profileObjectType = _bitStreamParser.ReadBits(2) + 1;
        _adtsInfo.Profile = (Gardalor.Frames.Sound.AACProfile)profileObjectType;
        int sampleRateIndex = _bitStreamParser.ReadBits(4);

        // The 4-bit index always fits the 16-entry table; indexes 13 to 15 yield 0.
        _adtsInfo.SampleRate = _sample_rates[sampleRateIndex]; //samples per second
        _bitStreamParser.ReadBits(1); // private bit
        int chanelconfig = _bitStreamParser.ReadBits(3);
        // The 3-bit channel configuration indexes _channelCounts, where 7 maps to 8 channels.
        _adtsInfo.ChannelCount = _channelCounts[chanelconfig];
    }

    /// <summary>
    /// Returns a header with bit depth fixed at 16. Example "1210": bits 00010 give object type 2,
    /// 0100 gives index 4 (44100 Hz) and 0010 gives 2 channels.
    /// </summary>
    internal static AacFrameHeader ParseConfigHex(string configHex, BitReader bitStreamParser)
    {
        byte[] configData = HexToBytes(configHex);

        bitStreamParser.Buffer = configData;
        bitStreamParser.Offset = 0;
        bitStreamParser.Count = configData.Length;
        bitStreamParser.BitPosition = 0;

        AudioSpecificConfig config = ReadAudioSpecificConfig(bitStreamParser);

        AacFrameHeader info = new AacFrameHeader()
        {
            BitsPerSample = 16,
            ChannelCount = _getChannelCount(config),
            Profile = (Gardalor.Frames.Sound.AACProfile)config.ObjectType,
            SampleRate = _getSampleRate(config)
        };

        return info;
    }

    private static byte[] HexToBytes(string hex)
    {
        // An odd trailing character is ignored, and a non-hex pair makes Convert.ToByte throw.
        int count = hex.Length / 2;
        byte[] bytes = new byte[count];
        for (int i = 0; i < count; i++)
        {
            string pair = hex.Substring(i * 2, 2);
            bytes[i] = Convert.ToByte(pair, 16);
        }
        return bytes;
    }

    private static int ReadAudioObjectType(BitReader bitStreamParser)
    {
        // A 5-bit value of 31 is an escape: the type becomes 32 plus the next 6 bits, so 31 then
        // 000001 gives 33.
        int objectType = bitStreamParser.ReadBits(5);
        if (objectType == 31)
        {
            objectType = bitStreamParser.ReadBits(6);
            objectType += 32;
        }
        return objectType;
    }

    private static ElementInfo ReadElementInfo(BitReader bitStreamParser, int channelConfig)
    {
        // Reads a frame-length flag, a flag for an optional 14-bit field, the extension flag, and
        // for channel configuration 0 front, side and back counts of 4, 2 and 4 bits.
        ElementInfo info = new ElementInfo()
        {
            FrameLengthFlag = bitStreamParser.ReadBit(),
            HasOptionalBits = bitStreamParser.ReadBit()
        };

        if (info.HasOptionalBits != 0)
            info.OptionalBits = bitStreamParser.ReadBits(14);

        info.ExtensionFlag = bitStreamParser.ReadBit();

        if (channelConfig == 0)
        {
            info.ChannelLayout.FrontChannels = bitStreamParser.ReadBits(4);
            info.ChannelLayout.SideChannels = bitStreamParser.ReadBits(2);
            info.ChannelLayout.BackChannels = bitStreamParser.ReadBits(4);
        }

        return info;
    }

    private static AudioSpecificConfig ReadAudioSpecificConfig(BitReader bitStreamParser)
    {
        AudioSpecificConfig config = new AudioSpecificConfig()
        {
            ChannelConfig = 0,
            ExplicitSampleRate = 0,
            ObjectType = ReadAudioObjectType(bitStreamParser),
            SampleRateIndex = bitStreamParser.ReadBits(4)
        };

        // Index 15 means the rate follows as a literal 24-bit value.
        if (15 == config.SampleRateIndex)
            config.ExplicitSampleRate = bitStreamParser.ReadBits(24);

        config.ChannelConfig = bitStreamParser.ReadBits(4);

        // -1 marks SBR and PS as not signalled, distinct from the 1 set below.
        config.SbrFlag = -1;
        config.PsFlag = -1;
        config.ExtensionObjectType = 0;
        config.ExtensionSampleRate = 0;
        config.ExtensionSampleRateIndex = 0;

        // Types 5 and 29 signal SBR, and 29 also PS; the extension rate index comes next, then the
        // core object type, which replaces ObjectType so Profile reports the core type.
        if (config.ObjectType == 5 || config.ObjectType == 29)
        {
            config.ExtensionObjectType = 5;
            config.SbrFlag = 1;
            if (config.ObjectType == 29)
                config.PsFlag = 1;

            config.ExtensionSampleRateIndex = bitStreamParser.ReadBits(4);
            if (config.ExtensionSampleRateIndex == 15)
                config.ExtensionSampleRate = bitStreamParser.ReadBits(24);

            config.ObjectType = ReadAudioObjectType(bitStreamParser);
        }

        // Only these object types carry the element fields; for others ElementInfo keeps its
        // default.
        switch (config.ObjectType)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 6:
            case 7:
            case 22:
                config.ElementInfo = ReadElementInfo(bitStreamParser, config.ChannelConfig);
                break;
        }

        return config;
    }

    /// <summary>
    /// Configurations 1 to 6 equal the channel count, 7 means 8 channels, and 0 or 8 to 15 report
    /// 0.
    /// </summary>
    private static int _getChannelCount(AudioSpecificConfig config)
    {
        int channelCount;
        switch (config.ChannelConfig)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                channelCount = config.ChannelConfig;
                break;
            case 7:
                channelCount = 8;
                break;
            default:
                channelCount = 0;
                break;
        }

        return channelCount;
    }

    /// <summary>
    /// Index 15 returns the explicit 24-bit rate; indexes 13 and 14 fall in the table and give 0.
    /// </summary>
    private static int _getSampleRate(AudioSpecificConfig config)
    {
        int explicitSampleRate = config.ExplicitSampleRate;
        int sampleRateIndex = config.SampleRateIndex;
        if (15 != sampleRateIndex)
            return _sample_rates[sampleRateIndex];

        return explicitSampleRate;
    }

    /// <summary>
    /// Indexed by the 3-bit ADTS channel configuration; the 16 entries also cover any 4-bit value.
    /// </summary>
    private static readonly int[] _channelCounts = new[]
        {
               0,
               1,
               2,
               3,
               4,
               5,
               6,
               8,
               0,
               0,
               0,
               0,
               0,
               0,
               0,
               0
        };

    /// <summary>
    /// Standard AAC sampling-frequency index table; entries 13 to 15 are 0.
    /// </summary>
    private static readonly int[] _sample_rates =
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
    #endregion

    #region subtypes

    private struct ChannelLayout
    {
        public int FrontChannels;
        public int SideChannels;
        public int BackChannels;
    }

    /// <summary>
    /// One frame's byte length, reconstructed index and absolute offset into the packet buffer.
    /// </summary>
    private struct SortableFrameSlot
    {
        public int Length;
        public int Index;
        public int Offset;
    }

    /// <summary>
    /// Layout holds whatever Configure copied from config.Bitrate.
    /// </summary>
    internal struct AacFrameHeader
    {
        public Gardalor.Frames.Sound.AACProfile Profile;
        public int BitsPerSample;
        public int SampleRate;
        public int ChannelCount;
        public int Layout;
    }

    /// <summary>
    /// ObjectType, SampleRateIndex, ExplicitSampleRate and ChannelConfig are what ParseConfigHex
    /// turns into the frame header.
    /// </summary>
    private struct AudioSpecificConfig
    {
        public int SbrFlag;
        public int PsFlag;
        public int ObjectType;
        public int SampleRateIndex;
        public int ExplicitSampleRate;
        public int ChannelConfig;
        public int ExtensionObjectType;
        public int ExtensionSampleRateIndex;
        public int ExtensionSampleRate;
        public ElementInfo ElementInfo;
    }

    private struct ElementInfo
    {
        public int FrameLengthFlag;
        public int HasOptionalBits;
        public int OptionalBits;
        public int ExtensionFlag;
        public ChannelLayout ChannelLayout;
    }

    #endregion subtypes
}
