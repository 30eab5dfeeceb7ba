/*
 * Decodes G7221 frames; unlike the G711 decoders, CodecInit forwards the sample rate and bitrate
 * from format to the native decoder, with zero for the last argument.
 */
using QuabeTec.PlatformInvoke;

namespace Gardalor.Sound {
    class G7221Decoder : GStandartDecoder {
        public G7221Decoder(GFormat format) : base(format) { }


        protected override void CodecInit() {
            decoderHandle = SpeechCodecNative.DecoderInit(GStandart.G7221, format.samplerate, format.bitrate, 0);
        }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G7221;
            }
        }
    }
}
