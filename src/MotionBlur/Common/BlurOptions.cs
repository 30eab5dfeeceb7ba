namespace MotionBlur.Common
{
    using System.ComponentModel;

    /// <summary>
    /// Уровень размытия картинки маской
    /// </summary>
    public enum BlurOptions
    {
        /// <summary>
        /// Низкий
        /// </summary>
        [Description("Plugins.MotionBlur.BlurLow")]
        Low = 0,
        /// <summary>
        /// Средний
        /// </summary>
        [Description("Plugins.MotionBlur.BlurMedium")]
        Medium,
        /// <summary>
        /// Высокий
        /// </summary>
        [Description("Plugins.MotionBlur.BlurHigh")]
        High
    }
}
