/*
 * Marks JPEG 2000 video, which CreateVideoCodec returns for VideoStreamFormats.Jpeg2000.
 */
using System.Xml.Serialization;

using Gardalor.Config;

public class Jpeg2000VideoCodec : VideoCodec2
{
}
