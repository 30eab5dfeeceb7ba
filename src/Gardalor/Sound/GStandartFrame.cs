/*
 * Base for the G-series frames: each instance registers the shared decoding rule with a routine
 * that casts the decoder to GStandartDecoder, decodes SourceBytes into acquiredItem and reports
 * Success or Fail.
 */
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;

namespace Gardalor.Sound
{
    abstract class GStandartFrame : SoundFrame
    {
        /// <summary>
        /// Created once in the static constructor and shared by every instance of every subclass.
        /// </summary>
        static FrameDecodingRule fullDecDef;

        static GStandartFrame() {
            fullDecDef = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, new FrameDecodings[0],
                new FrameDecodings[0]);
        }

        public GStandartFrame(Gardalor.IReferencedBytes undecodedData) : base(undecodedData) {
            RegisterDecoding(fullDecDef, FullDecodeRoutine);
        }

        public GStandartFrame(IReferencedBytes undecodedData, int rate, int bits, int channels, int bitrate) : base(undecodedData, rate, bits, channels, bitrate) {
            RegisterDecoding(fullDecDef, FullDecodeRoutine);
        }

        private DecodeStatus FullDecodeRoutine(DecoderBase decoder)
        {
            // Throws InvalidCastException if any other decoder type is passed.
            var audioDecoder = (GStandartDecoder)decoder;

            if (!audioDecoder.Decode(SourceBytes, out acquiredItem))
            {
                return DecodeStatus.Fail;
            }

            return DecodeStatus.Success;
        }
    }
}
