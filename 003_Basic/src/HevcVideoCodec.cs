/*
 * Holds H.265 stream settings: the VPS, SPS and PPS parameter sets as byte arrays that
 * XmlSerializer writes as hex text. HevcVideoCodec refers to one such set through a public field,
 * which the parameterless constructor leaves null.
 */
using System.Xml.Serialization;

using Gardalor.Config;

public class HevcParameterSets
{
    [XmlElement(DataType = "hexBinary")]
    public byte[] Vps
    {
        get { return vps; }
        set { vps = value; }
    }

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
    private byte[] vps;
    private byte[] sps;
    private byte[] pps;

    public HevcParameterSets() { }

    /// <summary>
    /// The arrays are stored by reference, not copied.
    /// </summary>
    public HevcParameterSets(byte[] vpsData, byte[] spsData, byte[] ppsData)
    {
        Vps = vpsData;
        Sps = spsData;
        Pps = ppsData;
    }
}

public class HevcVideoCodec : VideoCodec2
{
    public HevcParameterSets ParameterSets;

    public HevcVideoCodec()
    {
    }

    public HevcVideoCodec(HevcParameterSets parameterSets)
    {
        this.ParameterSets = parameterSets;
    }
}
