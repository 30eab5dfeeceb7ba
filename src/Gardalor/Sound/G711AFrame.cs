/*
 * G711A frame decoded through the shared GStandartFrame routine.
 */
using QuabeTec;
using QuabeTec.Decoders.Video.Common;

namespace Gardalor.Sound {
    class G711AFrame : GStandartFrame {
        public G711AFrame(IReferencedBytes undecodedData) : base(undecodedData, 8000, 16, 1, 64000) { }

        /// <summary>
        /// Overrides only the sample rate; bits per sample, channels and bitrate stay 16, 1 and
        /// 64000 as in the one-argument constructor.
        /// </summary>
        public G711AFrame(IReferencedBytes undecodedData, int samplesRate) : base(undecodedData, samplesRate, 16, 1, 64000) { }


        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G711A;
            }
        }
    }
}
