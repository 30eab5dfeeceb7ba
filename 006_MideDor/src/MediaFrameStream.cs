using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

// ReSharper disable once CheckNamespace
public class MediaFrameStream : MultipartStreamBase
{
    public MediaFrameStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameBufferField = new G711UCodec();
    }

    protected override void OnDataReceived(ByteDataChunk chunk, string contentType,
                                       Dictionary<string, string> headers)
    {

        // Video and image parts both count as frames. Parts whose type matches neither branch are
        // dropped.
        if (contentType.Contains("video") || contentType.Contains("image"))
        {
            // For this channel kind the frame is copied into a buffer one byte longer, with a zero
            // byte in front of the payload. A 100-byte chunk becomes 101 bytes.
            if (OwnerChannel is NalUnitValidator)
            {
                // The pooled buffer is released when the using block ends, so PushFrame has to be
                // finished with it by then.
                using (var referencedBytes = ReferencedBytesFactory.CreateReferencedBytes(chunk.Length + 1))
                {
                    referencedBytes.Buffer[referencedBytes.Offset] = 0;
                    System.Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset, referencedBytes.Buffer, referencedBytes.Offset + 1,
                                            chunk.Length);
                    VideoSource.PushFrame(referencedBytes.Buffer, referencedBytes.Offset,
                                                  referencedBytes.Length, isReliable: true,
                                                  ownerChanId: OwnerChannel);
                }
            }
            else
            {
                VideoSource.PushFrame(chunk, isReliable: true, ownerChanId: OwnerChannel);
            }
        }
        else if (conParams.IsSoundOn && contentType.Contains("audio"))
        {
            SoundSource.PushAudio(chunk, FrameBufferField);
        }
    }

    /// <summary>
    /// An empty request URI is returned, so no path is added to the connection address.
    /// </summary>
    protected override string GetRequestUri()
    {
        return string.Empty;
    }
}
