/*
 * Stores the streams, channel list, parser and authentication setting that an RTP parser is built
 * from, and saves and restores part of that state as XML. WriteXml writes the channels as a list
 * of RtpChannelConfig, then the parser's SetupState as a VideoCodec2, then three ints holding the
 * video, audio and metadata payload types. ReadXml reads the same items back in the same order and
 * builds a new parser whose concrete type depends on the restored codec settings. The streams and
 * Authentication are not written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtpParserSettings : ParserParameters, IXmlSerializable
{
    private System.IO.Stream _rtcpStream;
    private System.IO.Stream _rtpStream;
    private bool _isEnabled;

    public System.IO.Stream InputStream2 { get; set; }
    public System.IO.Stream OutputStream { get; set; }

    public System.IO.Stream HeaderStream { get; set; }
    public System.IO.Stream PayloadStream { get; set; }
    public List<RtpChannelDescription> Channels { get; set; }
    public SdpTrackParser RtpParser { get; set; }
    public AuthenticationType Authentication { get; set; }

    public System.IO.Stream RtcpStream
    {
        get { return _rtcpStream; }
        set { _rtcpStream = value; }
    }
    public System.IO.Stream RtpStream
    {
        get { return _rtpStream; }
        set { _rtpStream = value; }
    }

    public bool IsEnabled
    {
        get { return _isEnabled; }
        set { _isEnabled = value; }
    }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create the object before it calls
    /// ReadXml, which then fills Channels and RtpParser.
    /// </summary>
    public RtpParserSettings() { }

    /// <summary>
    /// Only the first stream goes to the base class; InputStream2, OutputStream, HeaderStream,
    /// PayloadStream and IsEnabled keep their defaults.
    /// </summary>
    public RtpParserSettings(System.IO.Stream stream,
                    System.IO.Stream rtcpStream,
                    System.IO.Stream rtpStream,
                    List<RtpChannelDescription> channels,
                    SdpTrackParser parser,
                    AuthenticationType auth) 
        : base(stream)
    {
        this.RtcpStream = rtcpStream; 
        this.RtpStream = rtpStream;
        this.Channels = channels;
        this.RtpParser = parser;
        this.Authentication = auth;
    }

    #region IXmlSerializable Members

    /// <summary>
    /// IXmlSerializable expects null here when no schema is supplied.
    /// </summary>
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

     public void ReadXml(System.Xml.XmlReader reader)
     {
         // Moves past the start of the wrapping element so the nested serializers begin at the
         // channel list; the reads below must follow the order WriteXml uses.
         reader.Read();

         XmlSerializer channelSerializer = new XmlSerializer(typeof(List<RtpChannelConfig>));
         List<RtpChannelConfig> xmlChannels = (List<RtpChannelConfig>)channelSerializer.Deserialize(reader);
         Channels = new List<RtpChannelDescription>(xmlChannels.Select((rtpXmlSerializedChannel) => new RtpChannelDescription(rtpXmlSerializedChannel)));

         XmlSerializer parserSerializer = new XmlSerializer(typeof(VideoCodec2));
         VideoCodec2 vCodecPars = (VideoCodec2)parserSerializer.Deserialize(reader);

         // The parser type is chosen from the runtime type of the codec settings, and H264 is
         // tested first. PlainVideoCodec and JpegVideoCodec share one handler, and any other type
         // throws NotSupportedException.
         if (vCodecPars as H264VideoCodec != null)
             RtpParser = new H264SdpMediaParser((vCodecPars as H264VideoCodec).UseNalUnitValidation);
         else if (vCodecPars is PlainVideoCodec || vCodecPars is JpegVideoCodec)
             RtpParser = new JpegFormatHandler();
         else if (vCodecPars is RawVideoCodec)
             RtpParser = new Mpeg4FormatHandler();
         else if (vCodecPars is HevcVideoCodec)
             RtpParser = new HevcFormatHandler();
         else
             throw new NotSupportedException("Неизвестный тип видеокодека при сериализации параметров Rtp-парсера");

         // These flags are fixed values and are not read from the XML, so a restored parser always
         // starts not started, secure and interleaved.
         RtpParser.SetupState = vCodecPars;
         RtpParser.IsRtpStarted = false;
         RtpParser.IsSecure = true;
         RtpParser.IsInterleaved = true;

         XmlSerializer intSerializer = new XmlSerializer(typeof(int));
         // The payload types come back as bare ints in video, audio, metadata order, so this order
         // and the order in WriteXml must stay the same.
         RtpParser.VideoPayloadType = (int)intSerializer.Deserialize(reader);
         RtpParser.AudioPayloadType = (int)intSerializer.Deserialize(reader);
         RtpParser.MetadataPayloadType = (int)intSerializer.Deserialize(reader);
     }

     public void WriteXml(System.Xml.XmlWriter writer)
     {
         // Channels and RtpParser must be set: Select on a null list throws ArgumentNullException,
         // and a null parser fails when SetupState is read.
         List<RtpChannelConfig> serializedChannels = Channels.Select((rtpChannel) => new RtpChannelConfig(rtpChannel)).ToList();
         XmlSerializer channelSerializer = new XmlSerializer(typeof(List<RtpChannelConfig>));
         channelSerializer.Serialize(writer, serializedChannels);

         XmlSerializer parserSerializer = new XmlSerializer(typeof(VideoCodec2));
         parserSerializer.Serialize(writer, RtpParser.SetupState);

         XmlSerializer intSerializer = new XmlSerializer(typeof(int));
         intSerializer.Serialize(writer, RtpParser.VideoPayloadType);
         intSerializer.Serialize(writer, RtpParser.AudioPayloadType);
         intSerializer.Serialize(writer, RtpParser.MetadataPayloadType); 
     }
    #endregion
}
