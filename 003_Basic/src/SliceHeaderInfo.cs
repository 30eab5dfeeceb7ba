/*
 * Parses the leading fields of an HEVC slice segment header into a SliceHeaderInfo. Fields are
 * read in bitstream order, and the PPS and SPS maps are needed because later fields depend on
 * them. The PPS decides whether a dependent-slice flag is present and how many reserved bits to
 * skip, and the SPS picture size sets the address width. Parsing stops after slice_type, and later
 * header fields are not read.
 */
using System.Collections.Generic;
using System.Linq;
using Basic.Parsing.ContentLevel.HEVC;

internal class SliceHeaderInfo
{
    #region Properties

    public bool FirstSliceInPicture {
        get => _firstSliceInPicture;
        set { _firstSliceInPicture = value; }
    }

    public bool NoOutputOfPriorPics {
        get => _noOutputOfPriorPics;
        set { _noOutputOfPriorPics = value; }
    }

    public int PpsId {
        get => _ppsId;
        set { _ppsId = value; }
    }

    public bool DependentSliceSegments {
        get => _dependentSliceSegments;
        set { _dependentSliceSegments = value; }
    }

    public int SliceAddress {
        get => _sliceAddress;
        set { _sliceAddress = value; }
    }

    public HevcSliceType SliceType {
        get => _sliceType;
        set { _sliceType = value; }
    }

    #endregion Properties

    #region Fields

    private bool _firstSliceInPicture;
    private bool _noOutputOfPriorPics;
    private int _ppsId;
    private bool _dependentSliceSegments;
    private int _sliceAddress;
    private HevcSliceType _sliceType;

    #endregion Fields
}

internal class HevcSliceHeaderParser
{
    public static SliceHeaderInfo ParseSliceHeader(
        byte[] data,
        int offset, int length,
        Dictionary<int, ParameterSetBase> ppsMap,
        Dictionary<int, ParameterSetBase> spsMap,
        RateLimitedLogger logger)
    {
        var skipper = new PatternSkipper();
        var reader = new BitReader(data, offset + 2, length, skipper) { BitPosition = 0 };
        var header = new SliceHeaderInfo();

        header.FirstSliceInPicture = reader.ReadBit() != 0; // first_slice_segment_in_pic_flag

        // The NAL type comes from the first header byte at offset. Only IRAP or reserved IRAP
        // types carry no_output_of_prior_pics_flag; for other types it stays false.
        if (HevcNaluTypeExtensions.IsIrapOrReservedIrap(HevcFrameAssembler.GetNaluType(data[offset]))) {
            header.NoOutputOfPriorPics = reader.ReadBit() != 0; // no_output_of_prior_pics_flag
        }

        header.PpsId = (int)reader.ReadUnsignedExpGolomb();
        if (header.PpsId >= 256) {
            throw new ValueOutOfRangeException(
                string.Format("PPS id out of range {0}", header.PpsId));
        }

        // An unknown PPS id is logged and the first map entry is used instead. An empty map makes
        // First() throw InvalidOperationException.
        if (!ppsMap.TryGetValue(header.PpsId, out ParameterSetBase pps)) {
            logger.ThrottledError(
                "PPS Error",
                "PPS id in frame incorrect. Taking first PPS from map",
                false);
            pps = ppsMap.First().Value;
        }
        var pictureSet = (PictureParameterSet)pps;
        if (!spsMap.TryGetValue(pictureSet.SpsId, out ParameterSetBase sps)) {
            logger.ThrottledError(
                "SPS Error",
                "SPS id in frame incorrect. Taking first SPS from map",
                false);
            sps = spsMap.First().Value;
        }
        var sequenceSet = (SequenceParameterSet)sps;
        if (!header.FirstSliceInPicture) {
            if (pictureSet.DependentSliceSegmentsEnabled) // dependent_slice_segments_enabled_flag
            {
                header.DependentSliceSegments = reader.ReadBit() != 0; // dependent_slice_segment_flag
            }
            // The address width is ceil(log2(PicSizeInCtbsY)); for example, 510 CTBs gives log2 ≈
            // 8.99, so 9 bits are read.
            var addressBits = (int)System.Math.Ceiling(System.Math.Log(sequenceSet.PicSizeInCtbsY, 2));
            header.SliceAddress = reader.ReadBits(addressBits); // slice_segment_address
        }
        // For the first slice in a picture, or when dependent slices are disabled, this flag stays
        // false, so slice_type is always read then.
        if (!header.DependentSliceSegments) {
            for (var i = 0; i < pictureSet.NumExtraSliceHeaderBits; i++) {
                reader.ReadBit(); // slice_reserved_flag
            }
            header.SliceType = (HevcSliceType)reader.ReadUnsignedExpGolomb(); // slice_type
        }
        return header;
    }
}
