/*
 * G729A frame with a single constructor that fixes the format at rate 8000, 16 bits, 1 channel and
 * bitrate 8000.
 */
using QuabeTec;
using QuabeTec.Decoders.Video.Common;

namespace Gardalor.Sound {
    class G729AFrame : GStandartFrame {
        public G729AFrame(IReferencedBytes undecodedData) : base(undecodedData, 8000, 16, 1, 8000) { }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G729A;
            }
        }
    }
}
