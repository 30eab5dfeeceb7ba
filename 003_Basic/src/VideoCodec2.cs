/*
 * Base of the video codec settings classes, with XmlInclude naming each subclass so XmlSerializer
 * can write and read them through a VideoCodec2 reference. CreateVideoCodec maps a stream format
 * to a new codec object, passing the NAL validation flag only to H.264 and using the RTSP JPEG
 * flag only for MJPEG and Jpeg.
 */
using System.Xml.Serialization;

using Gardalor.Config;

[XmlInclude(typeof(Jpeg2000VideoCodec))]
[XmlInclude(typeof(HevcVideoCodec))]
[XmlInclude(typeof(RawVideoCodec))]
[XmlInclude(typeof(H264VideoCodec))]
[XmlInclude(typeof(PlainVideoCodec))]
[XmlInclude(typeof(JpegVideoCodec))]
public abstract class VideoCodec2 : BaseStreamingCodecOptions
{
    public static VideoCodec2 CreateVideoCodec
        (
        VideoStreamFormats streamFormat, 
        bool useNalUnitValidation, 
        bool useRtspJpegCodec = false
        )
    {
        switch(streamFormat)
        {
            case VideoStreamFormats.H265:
                // The codec is returned without parameter sets, so ParameterSets stays null.
                return new HevcVideoCodec();

            case VideoStreamFormats.H264:
                return new H264VideoCodec(useNalUnitValidation);

            // A channel's MJPEG video is the codec's JPEG pictures.
            case VideoStreamFormats.MJPEG:
            case VideoStreamFormats.Jpeg:
            {
                if (useRtspJpegCodec)
                {
                    return new JpegVideoCodec();
                }

                return new PlainVideoCodec();
            }

            case VideoStreamFormats.Mpeg4:
                return new RawVideoCodec();

            case VideoStreamFormats.Jpeg2000:
                return new Jpeg2000VideoCodec();

            // Any other format, including an undefined enum value, throws UnsupportedException.
            default:
                throw new Basic.Exceptions.UnsupportedException("Указан неверный формат видео при создании видеокодека");
        }
    }

    public static uint DefaultCodecLatency = 350;
}
