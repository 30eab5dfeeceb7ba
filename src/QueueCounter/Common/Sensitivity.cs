using System.ComponentModel;

namespace QueueCounter.Common
{
#pragma warning disable 419
    /// <summary>
    /// Порог чувствительности системы подсчета людей
    /// </summary>
    public enum Sensitivity
    {
        /// <summary>
        /// Минимальная чувствительность
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SensitivityMin")]
        Minimum,
        /// <summary>
        /// Низкая чувствительность
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SensitivityLow")]
        Low,
        /// <summary>
        /// Средняя чувствительность
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SensitivityMed")]
        Medium,
        /// <summary>
        /// Высокая чувствительность
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SensitivityHigh")]
        High,
        /// <summary>
        /// Максимальная чувствительность
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SensitivityMax")]
        Maximum
    }
#pragma warning restore 419
}
