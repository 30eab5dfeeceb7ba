using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace SymeZo
{
    /// <summary>Decodes the frames a picture encoder takes, one at a time on its thread.</summary>
    public sealed class SyncFrameDecoder : IDisposable
    {
        private readonly SyncDecodingCluster _decoder;

        public SyncFrameDecoder(SyncDecodingCluster decoder)
        {
            _decoder = decoder;
        }

        /// <summary>The frame's picture; null while the decoder gives none.</summary>
        public DecodedVideoFrame DecodeVideoFrame(FrameRef frame, bool popData)
        {
            var decoded = _decoder.DecodeVideoFrame(frame, popData);
            return decoded == null ? null : new DecodedVideoFrame(decoded);
        }

        public void Dispose()
        {
            _decoder.Dispose();
        }
    }

    /// <summary>A decoded picture: its pixels, size, pixel format, time and the coding it was decoded from.</summary>
    public sealed class DecodedVideoFrame : IDisposable
    {
        private readonly BufferKey _picture;
        private readonly IVideoFrameInfo _info;

        public DecodedVideoFrame(BufferKey picture)
        {
            _picture = picture;
            _info = picture as IVideoFrameInfo;
        }

        public byte[] GetBytes()
        {
            return _picture.GetDecodedData() ?? _picture.ToBytes();
        }

        public int ResolutionX => _picture.GetWidth();

        public int ResolutionY => _picture.GetHeight();

        public int Stride => _picture.GetStride();

        public McPixelFormats PixelFormat => _info == null ? McPixelFormats.Format32bppArgb : _info.Format;

        public DateTime TimeStamp => _info == null ? DateTime.UtcNow : _info.TimeStamp;

        public FrameEncodingFormats Codec => _info == null ? default(FrameEncodingFormats) : _info.EncodingFormat;

        /// <summary>Another reference to the same picture, released on its own (065's FrameSearchStep).</summary>
        public DecodedVideoFrame Clone()
        {
            return new DecodedVideoFrame((BufferKey)_picture.CreateReferencedCopy());
        }

        public void Dispose()
        {
            _picture.Dispose();
        }
    }

    public static class FrameDecodingServiceExtensions
    {
        /// <summary>The service's decoder of single frames (the decoding service here is FrameServiceFactory).</summary>
        public static SyncFrameDecoder GetSyncDecoder(this FrameDecodingService service, bool forceUseAltVideoDecoder)
        {
            var factory = service as FrameServiceFactory;
            if (factory == null)
                throw new NotSupportedException("The decoding service " + service.GetType().Name + " decodes no single frames.");
            return new SyncFrameDecoder(factory.CreateSyncDecodingCluster(forceUseAltVideoDecoder));
        }

        public static bool IsMjpeg(this FrameEncodingFormats format)
        {
            return FrameFormatHelper.IsMjpeg(format);
        }
    }
}
