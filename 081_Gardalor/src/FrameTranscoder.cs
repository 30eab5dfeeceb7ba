/*
 * Re-encodes one MJPEG frame. It decodes the frame's undecoded byte slice into a GDI+ bitmap,
 * saves it as JPEG at quality 85 with fixed scan and render settings, and returns a copy of the
 * frame whose undecoded data is swapped for the new bytes.
 */
using System;
using Common;
using Gardalor;
using Gardalor.Config;
using System.Linq;
using Gardalor.ClientServer.Rtsp.NetRequestsHandling;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Gardalor.RealTimeFrameProviding;

internal class FrameTranscoder
{
    public static FrameRef TranscodeMjpeg(FrameRef originalMjpegFrame)
    {
        // A GDI+ codec lookup by MIME type; First throws if no JPEG codec is installed. The
        // encoder list gives the codec passed to Save.
        ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageEncoders().First(t => t.MimeType == "image/jpeg");
        var originalBytes = originalMjpegFrame.FrameWrapper.UndecodedRefData;
        // The stream reads only the frame's offset and length window of the shared buffer.
        using (var originalMemoryStream = new MemoryStream(originalBytes.Buffer, originalBytes.Offset, originalBytes.Length))
        {
            // Embedded colour management is used, and image data validation is skipped during
            // decoding.
            using (var originalImage = (Bitmap)Image.FromStream(originalMemoryStream, true, false))
            {
                using (var newMemoryStream = new MemoryStream())
                {
                    using (EncoderParameters encoderParameters = new EncoderParameters(3))
                    {
                        encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 85L);
                        encoderParameters.Param[1] = new EncoderParameter(Encoder.ScanMethod, (long)EncoderValue.ScanMethodInterlaced);
                        encoderParameters.Param[2] = new EncoderParameter(Encoder.RenderMethod, (long)EncoderValue.RenderNonProgressive);
                        originalImage.Save(newMemoryStream, imageCodecInfo, encoderParameters);
                        var result = originalMjpegFrame.GetCopy();

                        // The copy's existing undecoded data is released before its reference is
                        // replaced by the new buffer.
                        result.FrameWrapper.UndecodedRefData.Dispose();
                        // ToArray gives an array of exactly the encoded length, and one consumer
                        // is registered on it before it is wrapped.
                        var data = new ReusableArray<byte>(newMemoryStream.ToArray());
                        data.AddConsumers(1);
                        result.FrameWrapper.UndecodedRefData = new ReferencedBytesAdapter(data);
                        return result;
                    }
                }
            }
        }
    }
}
