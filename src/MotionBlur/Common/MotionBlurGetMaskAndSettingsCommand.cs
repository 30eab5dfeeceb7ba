using System;

namespace MotionBlur.Common
{
    /// <summary>
    /// Command для получения настроек маски для конкретного канала
    /// </summary>
    [Serializable]
    [System.AlarusSerializable]
    public class MotionBlurGetMaskAndSettingsCommand
    {
        /// <summary>
        /// Ширина кадра
        /// </summary>
        public int FrameWidth { get; }
        /// <summary>
        /// Высота кадра
        /// </summary>
        public int FrameHeight { get; }

        /// <summary>
        /// The frame size is passed along so the mask in the answer can be built for this frame's
        /// dimensions.
        /// </summary>
        public MotionBlurGetMaskAndSettingsCommand(int frameWidth, int frameHeight)
        {
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
        }
    }
}
