/*
 * G726 frame that also carries the bit order of its bytes, alongside the base format values.
 */
using QuabeTec;
using QuabeTec.Decoders.Video.Common;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound {
    class G726Frame : GStandartFrame {
        GBitOrder bitOrder;

        public const int AdditionalDataElementsCount = 5;

        /// <summary>
        /// Leaves bitOrder at its default value and sets no format values.
        /// </summary>
        public G726Frame(IReferencedBytes undecodedData) : base(undecodedData) { }

        /// <summary>
        /// Sample rate defaults to 8000; the four-argument overload sets it explicitly. Bits per
        /// sample and channels are 16 and 1 in both.
        /// </summary>
        public G726Frame(IReferencedBytes undecodedData, int bitrate, GBitOrder bitorder) : base(undecodedData, 8000, 16, 1, bitrate) {
            bitOrder = bitorder;
        }

        public G726Frame(IReferencedBytes undecodedData, int bitrate, GBitOrder bitorder, int samplesrate) : base(undecodedData, samplesrate, 16, 1, bitrate) {
            bitOrder = bitorder;
        }

        public override FrameEncodingFormats EncodingFormat {
            get {
                return FrameEncodingFormats.G726;
            }
        }

        public GBitOrder BitOrder { get => bitOrder; set => bitOrder = value; }
    }
}
