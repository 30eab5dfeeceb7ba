using System;
using System.Collections.Generic;
using Gardalor.Frames.Video;

/// <summary>
/// H.264 slice header reader of the frame assemblers: keeps the SPS and PPS of the stream's init data
/// (Annex B, start codes in front) and reads the start of each slice header (ITU-T H.264 7.3.3).
/// </summary>
public class SliceHeaderParser
{
    private readonly Dictionary<int, int> log2MaxFrameNumBySps = new Dictionary<int, int>();
    private readonly Dictionary<int, bool> separateColourPlaneBySps = new Dictionary<int, bool>();
    private readonly Dictionary<int, int> spsIdByPps = new Dictionary<int, int>();

    /// <summary>Kind of frame from an H.264 slice_type (0-9).</summary>
    public static H264_FrameTypes ToFrameType(int sliceType)
    {
        switch (sliceType < 0 ? -1 : sliceType % 5)
        {
            case 0: return H264_FrameTypes.P;
            case 1: return H264_FrameTypes.B;
            case 2: return H264_FrameTypes.I;
            default: return H264_FrameTypes.Other;
        }
    }

    /// <summary>True once an SPS and a PPS that names it have been read.</summary>
    public bool HasParameterSets()
    {
        return spsIdByPps.Count > 0;
    }

    /// <summary>The assemblers' other names of HasParameterSets.</summary>
    public bool IsReady() => HasParameterSets();

    public bool IsInitialized() => HasParameterSets();

    public bool SPPSReceived() => HasParameterSets();

    public bool HasCreatedSPSPPS() => HasParameterSets();

    public bool ContinueConditionCHECK() => HasParameterSets();

    public bool IsNeedInitData() => HasParameterSets();

    public bool CheckNeedRead() => HasParameterSets();

    public bool CheckPrefix() => HasParameterSets();

    public bool NewSPSandPPSreceived() => HasParameterSets();

    /// <summary>
    /// Reads every SPS (NAL type 7) and PPS (NAL type 8) of the Annex B bytes. 0 when both were read,
    /// -1 otherwise.
    /// </summary>
    public int ParseParameterSets(byte[] data)
    {
        if (data == null) return -1;
        try
        {
            for (int i = 0; i + 3 < data.Length; i++)
            {
                if (data[i] != 0 || data[i + 1] != 0 || data[i + 2] != 1) continue;
                int nal = i + 3;
                int end = nal + 1;
                while (end + 2 < data.Length && !(data[end] == 0 && data[end + 1] == 0 && data[end + 2] <= 1)) end++;
                if (end + 2 >= data.Length) end = data.Length;
                int type = data[nal] & 31;
                var reader = new BitReader(data, nal + 1, end - nal - 1, new PatternSkipper());
                if (type == 7) ReadSps(reader);
                else if (type == 8) ReadPps(reader);
                i = end - 1;
            }
        }
        catch (IndexOutOfRangeException)
        {
            return -1;
        }
        return HasParameterSets() ? 0 : -1;
    }

    /// <summary>The assemblers' other names of ParseParameterSets.</summary>
    public int ParseInitData(byte[] data) => ParseParameterSets(data);

    public int ParseSpecInitData(byte[] data) => ParseParameterSets(data);

    public int CheckArr(byte[] data) => ParseParameterSets(data);

    public int Compare(byte[] data) => ParseParameterSets(data);

    public int ValidateSPS(byte[] data) => ParseParameterSets(data);

    public int SetNewRawFrame(byte[] data) => ParseParameterSets(data);

    public int Parse(byte[] data) => ParseParameterSets(data);

    private void ReadSps(BitReader reader)
    {
        int profileIdc = reader.ReadBits(8);
        reader.ReadBits(16); // constraint_set flags, reserved_zero_2bits, level_idc
        int spsId = reader.ReadUnsignedExpGolomb();
        bool separateColourPlane = false;
        if (profileIdc == 100 || profileIdc == 110 || profileIdc == 122 || profileIdc == 244 || profileIdc == 44
            || profileIdc == 83 || profileIdc == 86 || profileIdc == 118 || profileIdc == 128 || profileIdc == 138
            || profileIdc == 139 || profileIdc == 134 || profileIdc == 135)
        {
            int chromaFormatIdc = reader.ReadUnsignedExpGolomb();
            if (chromaFormatIdc == 3) separateColourPlane = reader.ReadBit() == 1;
            reader.ReadUnsignedExpGolomb(); // bit_depth_luma_minus8
            reader.ReadUnsignedExpGolomb(); // bit_depth_chroma_minus8
            reader.ReadBit(); // qpprime_y_zero_transform_bypass_flag
            if (reader.ReadBit() == 1) // seq_scaling_matrix_present_flag
            {
                for (int i = 0; i < (chromaFormatIdc != 3 ? 8 : 12); i++)
                {
                    if (reader.ReadBit() != 1) continue; // seq_scaling_list_present_flag[i]
                    int size = i < 6 ? 16 : 64, last = 8, next = 8;
                    for (int j = 0; j < size && next != 0; j++)
                    {
                        next = (last + reader.ReadSignedExpGolomb() + 256) % 256;
                        if (next != 0) last = next;
                    }
                }
            }
        }
        log2MaxFrameNumBySps[spsId] = reader.ReadUnsignedExpGolomb() + 4;
        separateColourPlaneBySps[spsId] = separateColourPlane;
    }

    private void ReadPps(BitReader reader)
    {
        int ppsId = reader.ReadUnsignedExpGolomb();
        int spsId = reader.ReadUnsignedExpGolomb();
        if (log2MaxFrameNumBySps.ContainsKey(spsId)) spsIdByPps[ppsId] = spsId;
    }

    /// <summary>
    /// Reads the slice header of the NAL unit whose header byte (or FU header) is at offset: slice_type
    /// into sliceType, frame_num into frameNum. Returns first_mb_in_slice.
    /// </summary>
    public int ParseSliceHeader(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        var reader = new BitReader(data, offset + 1, data.Length - offset - 1, new PatternSkipper());
        int firstMb = reader.ReadUnsignedExpGolomb();
        sliceType = reader.ReadUnsignedExpGolomb();
        int ppsId = reader.ReadUnsignedExpGolomb();
        int spsId;
        if (!spsIdByPps.TryGetValue(ppsId, out spsId)) return firstMb;
        if (separateColourPlaneBySps[spsId]) reader.ReadBits(2); // colour_plane_id
        frameNum = reader.ReadBits(log2MaxFrameNumBySps[spsId]);
        return firstMb;
    }

    /// <summary>The assemblers' other names of ParseSliceHeader.</summary>
    public int ReadSliceHeader(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int SliceHeaderParse(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int NALType5And1_DetectCALC(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int GetNalInfo(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int ReadFrameNumberReturnFirstMb(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int UpdateNALsliceType(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int DecodeNalUnitAndSEI(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }

    public int ParseSlice(byte[] data, int offset, ref int sliceType, ref int frameNum)
    {
        return ParseSliceHeader(data, offset, ref sliceType, ref frameNum);
    }
}
