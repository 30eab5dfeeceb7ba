/*
 * Adds no behaviour of its own to the base encoder: the constructor passes every setting through
 * unchanged, and the inherited video queue is exposed to outside code through a getter-only
 * property.
 */
using Gardalor;
using SymeZo.External;

namespace SymeZo.FrameEncoders
{
    using IFrameDecodingService = FrameDecodingService;

	/// <summary>
	/// Кодировщик кадров для архива
	/// </summary>
	internal class ArchiveFrameEncoder : FrameEncoder
	{
        /// <summary>
        /// There is no setter, so callers can reach the inherited queue but cannot replace it.
        /// </summary>
        public OnlyCompleteFramesQueue VideoSourceQueue
        {
            get
            {
                return VideoQueue;
            }
        }

		/// <summary>
		/// Конструктор класса
		/// </summary>
        public ArchiveFrameEncoder(IFrameDecodingService frameDecodingService, int resolutionX, int resolutionY, int globalFpsLimit, bool usePFrames, bool allowOriginalMjpeg, Gardalor.Config.RotationModes  rotationMode, bool minQueueSize = false)
            : base(frameDecodingService, resolutionX, resolutionY, globalFpsLimit, usePFrames, allowOriginalMjpeg, rotationMode, minQueueSize)
		{
		}
	}
}
