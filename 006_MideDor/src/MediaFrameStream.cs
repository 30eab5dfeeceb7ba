/*
 * Sends each multipart chunk to a media source chosen by its content type. Video and image chunks
 * go to videoSource with videoCodec; when that codec is a NalUnitValidator, the chunk is first
 * copied into a pooled buffer behind one zero byte. Audio chunks go to soundSource with the
 * G711UCodec instance kept in settings, but only while conParams.IsSoundOn is set.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MultipartStreamBase = HttpMediaStreamProviderBase;
using NalUnitValidator = H264VideoCodec;

// ReSharper disable once CheckNamespace
public class MediaFrameStream : MultipartStreamBase
{
    public MediaFrameStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        settings = new G711UCodec();
    }

    protected override void ProcessChunk(ByteDataChunk chunk, string contentType,
                                       Dictionary<string, string> headers)
    {

        // Contains is case-sensitive, so only lowercase "video", "image" or "audio" in the content
        // type selects a branch; a chunk that matches none, or audio while sound is off, is not
        // submitted.
        if (contentType.Contains("video") || contentType.Contains("image"))
        {
            if (videoCodec is NalUnitValidator)
            {
                // One extra byte holds the zero prefix: a 100-byte chunk needs 101 bytes, with the
                // payload copied to Offset + 1. The buffer is disposed as soon as Submit returns.
                using (var referencedBytes = memoryManager.CreateReferencedBytes(chunk.Length + 1))
                {
                    referencedBytes.Buffer[referencedBytes.Offset] = 0;
                    System.Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset, referencedBytes.Buffer, referencedBytes.Offset + 1,
                                            chunk.Length);
                    videoSource.Submit(referencedBytes.Buffer, referencedBytes.Offset,
                                                  referencedBytes.Length, true,
                                                  videoCodec);
                }
            }
            else
            {
                videoSource.Submit(chunk, true, videoCodec);
            }
        }
        else if (conParams.IsSoundOn && contentType.Contains("audio"))
        {
            soundSource.PushPayload(chunk, settings);
        }
    }

    protected override string GetMediaPath()
    {
        return string.Empty;
    }
}
