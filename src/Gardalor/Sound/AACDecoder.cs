using System;
using System.Runtime.InteropServices;

namespace Gardalor.Sound
{
    /// <summary>
    /// Decoder of a camera's AAC sound through the native AAC codec, opened for the stream's parameters (profile, sample
    /// rate, channels): each raw access unit is decoded to interleaved 16-bit PCM. The codec is opened by Initialize
    /// and closed by ReleaseDecoder.
    /// </summary>
    public class AACDecoder : SoundDecoder
    {
        private readonly object _sync = new object();
        private readonly AACFormat _format;
        private IntPtr _decoderHandle = IntPtr.Zero;

        public AACDecoder(AACFormat format)
        {
            _format = format;
        }

        ~AACDecoder()
        {
            ReleaseDecoder();
        }

        public AACFormat Format
        {
            get { return _format; }
        }

        public override FrameEncodingFormats EncodingFormat
        {
            get { return FrameEncodingFormats.AAC; }
        }

        /// <summary>
        /// The stream parameters an SDP's config (its AudioSpecificConfig) gives, written into the format.
        /// </summary>
        public static void ConfigToAACFormat(AACFormat format, int config)
        {
            AacCodecNative.decoder_config_to_format(format, config);
        }

        /// <summary>
        /// The first access unit of an RTP payload, found by its AU headers; false if the payload holds none whole.
        /// </summary>
        public static bool ParseRTPFrame(IReferencedBytes rtpPayload, out IReferencedBytes accessUnit, AACSDPFields sdpFields)
        {
            accessUnit = null;
            var pinned = GCHandle.Alloc(rtpPayload.Buffer, GCHandleType.Pinned);
            try
            {
                int offset, size;
                if (AacCodecNative.decoder_parse_rtp(pinned.AddrOfPinnedObject() + rtpPayload.Offset, rtpPayload.Length, out offset, out size, sdpFields) != 0)
                    return false;
                accessUnit = rtpPayload.CreateSubReferencedBytes(offset, size);
                return true;
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Calling it again closes the codec opened before. A format the codec cannot open leaves it closed.
        /// </summary>
        public override void Initialize()
        {
            lock (_sync)
            {
                if (_decoderHandle != IntPtr.Zero)
                    AacCodecNative.DecoderFinalize(_decoderHandle);
                _decoderHandle = AacCodecNative.decoder_init(_format);
            }
        }

        /// <summary>
        /// False when the codec is not open or refuses the access unit; output is then null.
        /// </summary>
        public bool Decode(IReferencedBytes input, out object output)
        {
            output = null;
            lock (_sync)
            {
                if (_decoderHandle == IntPtr.Zero || input.Length == 0)
                    return false;
                var pinned = GCHandle.Alloc(input.Buffer, GCHandleType.Pinned);
                try
                {
                    IntPtr result;
                    int size;
                    if (AacCodecNative.DecoderGetFrame(_decoderHandle, pinned.AddrOfPinnedObject() + input.Offset, input.Length, out result, out size) != 0)
                        return false;
                    var pcm = new byte[size];
                    Marshal.Copy(result, pcm, 0, size);
                    output = pcm;
                    return true;
                }
                finally
                {
                    pinned.Free();
                }
            }
        }

        public override void ReleaseDecoder()
        {
            lock (_sync)
            {
                if (_decoderHandle != IntPtr.Zero)
                {
                    AacCodecNative.DecoderFinalize(_decoderHandle);
                    _decoderHandle = IntPtr.Zero;
                }
            }
        }
    }
}
