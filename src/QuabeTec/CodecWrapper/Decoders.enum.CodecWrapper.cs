/*
 * Defines a factory service that creates ICodecWrapperH264HwDecoder instances from subscriber
 * parameters, and that decoder's contract: geometry and extra data as properties, CPU init from
 * data or GPU init with a DirectView window and device, buffer decoding, and unmanaged release.
 */
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.DirectView.Base;
using Gardalor.DirectView.Decoder;

using System;

namespace QuabeTec.CodecWrapper
{
    public interface ICodecWrapperDecoderFabric : IService
    {
        ICodecWrapperH264HwDecoder CreateDecoderInstance(DecodingSubscriberParams decodingParametrs);
    }

    public interface ICodecWrapperH264HwDecoder : IDecoderExtension, IDisposable, IDirectViewDecoderService
    {
        int FrameWidth { get; set; }

        int FrameHeight { get; set; }

        int BufferSize { get; set; }

        int Stride { get; set; }

        bool UseHardware { get; set; }

        bool IsInitialized { get; }

        bool IsHardwareActive { get; }

        byte[] ExtraData { get; set; }

        int InitCpu(byte[] specInitData);

        int InitGpu(IDirectViewWindow hwndSource, IDirectViewDevice device);

        /// <summary>
        /// The output arrays and the required type are ref, so the decoder may replace them; read
        /// them after the call.
        /// </summary>
        bool DecodeBuffer(bool isKeyFrame, IReferencedBytes buff, ref VideoRequiredTypes videoRequiredType, ref byte[] bgrByRef, ref byte[] bgr8X8ByRef);

        void FreeUnmanaged();
    }
}
