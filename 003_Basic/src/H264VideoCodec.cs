/*
 * Holds H.264 stream settings: the SPS and PPS parameter sets as byte arrays, and a flag fixed at
 * construction on whether NAL units are validated. H264VideoCodec refers to an H264ParameterSets
 * through a public field that stays null unless the two-argument constructor supplies it.
 */
using System.Xml.Serialization;

using Gardalor.Config;

public class H264ParameterSets
{
    /// <summary>
    /// hexBinary makes XmlSerializer write each byte as two hex digits rather than base64.
    /// </summary>
    [XmlElement(DataType = "hexBinary")]
    public byte[] Sps
    {
        get { return sps; }
        set { sps = value; }
    }

    [XmlElement(DataType = "hexBinary")]
    public byte[] Pps
    {
        get { return pps; }
        set { pps = value; }
    }
    private byte[] sps;
    private byte[] pps;

    public H264ParameterSets() { }

    public H264ParameterSets(byte[] spsData, byte[] ppsData)
    {
        Sps = spsData;
        Pps = ppsData;
    }
}

public class H264VideoCodec : VideoCodec2
{
    public const string UseNalUnitValidationKey = "usenalunitvalidation";
    public H264ParameterSets ParameterSets;
    private readonly bool useNalUnitValidation;

    public bool UseNalUnitValidation
    {
        get { return useNalUnitValidation; }
    }

    public H264VideoCodec(bool useNalUnitValidation)
    {
        this.useNalUnitValidation = useNalUnitValidation;
    }

    public H264VideoCodec(H264ParameterSets parameterSets, bool useNalUnitValidation)
        : this(useNalUnitValidation)
    {
        ParameterSets = parameterSets;
    }

    private H264VideoCodec()
    {
    }
}
