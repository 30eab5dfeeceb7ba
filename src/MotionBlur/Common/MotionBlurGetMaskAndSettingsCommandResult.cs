using System;

namespace MotionBlur.Common
{
    /// <summary>
    /// Результат команды <see cref="MotionBlurGetMaskAndSettingsCommand"/>
    /// </summary>
    [Serializable]
    [System.AlarusSerializable]
    public class MotionBlurGetMaskAndSettingsCommandResult
    {
        /// <summary>
        /// Маска
        /// </summary>
        public short[,] MotionMask { get; }
        /// <summary>
        /// Уровень размытия
        /// </summary>
        public BlurOptions BlurOptions { get; }

        /// <summary>
        /// The mask and the blur level are returned together so one round trip gives both.
        /// </summary>
        public MotionBlurGetMaskAndSettingsCommandResult(short[,] mask, BlurOptions blurOpt)
        {
            MotionMask = mask;
            BlurOptions = blurOpt;
        }
    }
}
