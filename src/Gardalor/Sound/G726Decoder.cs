/*
 * Decodes G726 frames; CodecInit passes zero for the sample rate but forwards the bitrate and bit
 * order from format to the native decoder.
 */
using QuabeTec.PlatformInvoke;

namespace Gardalor.Sound {
    class G726Decoder : GStandartDecoder {
        public G726Decoder(GFormat format) : base(format) { }

        protected override void CodecInit() {
            decoderHandle = SpeechCodecNative.DecoderInit(GStandart.G726, 0, format.bitrate, format.bitOrder);
        }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G726;
            }
        }
    }
}
