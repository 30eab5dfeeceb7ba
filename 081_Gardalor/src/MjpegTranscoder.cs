/*
 * Re-encodes one MJPEG frame. It decodes the frame's undecoded JPEG bytes with System.Drawing and
 * saves them again as JPEG through the first registered JPEG encoder, with fixed quality, scan and
 * render parameters. It then returns a copy of the frame whose undecoded data is replaced by the
 * new bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class MjpegTranscoder {
    public static FrameRef TranscodeMjpeg(FrameRef originalMjpegFrame) {
        // First throws InvalidOperationException if no installed encoder reports the image/jpeg
        // MIME type, so a missing JPEG codec fails here before any decoding.
        var imageCodecInfo = ImageCodecInfo.GetImageEncoders().First(t => t.MimeType == "image/jpeg");
        var buffer = originalMjpegFrame.FrameWrapper.UndecodedRefData;
        // The stream wraps only the Offset to Offset+Length slice of the buffer, so a frame stored
        // inside a larger shared array is read without its neighbours.
        using (var originalStream = new MemoryStream(buffer.Buffer, buffer.Offset, buffer.Length)) {
            // With validateImageData set to false, GDI+ skips the full data check while loading.
            using (var image = (Bitmap) System.Drawing.Image.FromStream(originalStream, useEmbeddedColorManagement: true, validateImageData: false)) {
                using (var resultMemoryStream = new MemoryStream()) {
                    using (var encoderParameters = new EncoderParameters(3)) {
                        // Quality is on a 0 to 100 scale.
                        encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 85L);
                        encoderParameters.Param[1] = new EncoderParameter(Encoder.ScanMethod, (long) EncoderValue.ScanMethodInterlaced);
                        encoderParameters.Param[2] = new EncoderParameter(Encoder.RenderMethod, 12L);
                        image.Save(resultMemoryStream, imageCodecInfo, encoderParameters);
                        // The copy's own undecoded data is disposed before the field is
                        // overwritten, so the reference it held is released.
                        var newFrameRef = originalMjpegFrame.GetCopy();
                        ((IDisposable) newFrameRef.FrameWrapper.UndecodedRefData).Dispose();

                        // ToArray copies the encoded output into an array sized exactly to the
                        // written bytes.
                        var refData = new ReusableArray<byte>(resultMemoryStream.ToArray());
                        // The reference starts with one consumer, which is the returned frame.
                        newFrameRef.FrameWrapper.UndecodedRefData = new ByteArrayReference(refData);
                        return newFrameRef;
                    }
                }
            }
        }
    }
}
