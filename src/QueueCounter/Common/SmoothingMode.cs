using System.ComponentModel;

namespace QueueCounter.Common
{
#pragma warning disable 419
    /// <summary>
    /// Интервал сглаживания
    /// </summary>
    public enum SmoothingMode
    {
        /// <summary>
        /// Без сглаживания
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SmoothingDisabled")]
        None,
        /// <summary>
        /// 10 секунд
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.Interval10Sec")]
        Interval10Sec,
        /// <summary>
        /// 15 секунд
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.Interval15Sec")]
        Interval15Sec,
        /// <summary>
        /// 30 секунд
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.Interval30Sec")]
        Interval30Sec,
        /// <summary>
        /// 60 секунд
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.Interval60Sec")]
        Interval60Sec
    }
#pragma warning restore 419
}
