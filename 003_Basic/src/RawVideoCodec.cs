/*
 * Carries Mpeg4 video settings as an opaque payload byte array that XmlSerializer writes as hex.
 */
using System.Xml.Serialization;

using Gardalor.Config;

public class RawVideoCodec : VideoCodec2
{
    [XmlElement(DataType = "hexBinary")]
    public byte[] Payload;

    public RawVideoCodec() { }

    public RawVideoCodec(byte[] payload)
    {
        Payload = payload;
    }
}
