/*
 * Fetches one frame for a channel and time through the injected image-preparing service, decodes
 * it, draws the detected face region onto it and re-encodes it as JPEG. An empty frame or any
 * exception gives null instead of bytes, and exceptions are logged rather than rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Gardalor;
using Gardalor.Analysis.FaceRecognition;
using Gardalor.Action_;

internal class FaceImageService
{
    private readonly IFaceImagePreparingService _faceImagePreparingService;

    public FaceImageService(IFaceImagePreparingService faceImagePreparingService)
    {
        _faceImagePreparingService = faceImagePreparingService;
    }

    public async Task<byte[]> GetFacePhotoAsync(
        AuthInfo authInfo,
        FaceDetectedNotifyEventAttachments notifyEventAttachments,
        Guid channelId,
        DateTime bestShotTime)
    {
        try
        {
            var frameData = await _faceImagePreparingService.GetPhotoAsync(
                authInfo,
                channelId,
                bestShotTime);
            // An empty frame cannot be decoded into a Bitmap, so it returns null before decoding
            // is tried.
            if (frameData.Length == 0)
            {
                return null;
            }

            using (var memoryStream = new MemoryStream())
            {
                using (var memoryStreamImage = new MemoryStream(frameData))
                {
                    using (var bitmap = new Bitmap(memoryStreamImage))
                    {
                        IdentifiedFacesHelper.DrawFaceRegionOnFaceImage(bitmap, notifyEventAttachments);
                        // The bitmap is modified in place by the drawing call, then saved as JPEG
                        // whatever format it arrived in.
                        bitmap.Save(memoryStream, ImageFormat.Jpeg);
                    }
                }
                // The output stream is still open here, so its bytes remain readable after the
                // bitmap and input stream are disposed.
                return memoryStream.ToArray();
            }
        }
        catch (Exception e)
        {
            SmartAssistantLoggers.ServiceLogger.LogException(e, "Error during getting photo");
        }

        return null;
    }
}
