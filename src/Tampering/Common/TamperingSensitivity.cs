/*
 * Five ordered sensitivity levels with the implicit values Minimum = 0 through Maximum = 4, chosen
 * separately for each detector in TamperingSettings. Each Description holds a localization key,
 * and these keys sit under Plugins.QueueCounter.
 */
namespace Tampering.Common
{
    /// <summary>
    /// Чувствительность детекторов несфокусированности, загорания освещения и условного закрывания крышкой
    /// </summary>
    public enum TamperingSensitivity
    {
        [System.ComponentModel.Description("Plugins.QueueCounter.GUI.SensitivityMin")]
        Minimum,

        [System.ComponentModel.Description("Plugins.QueueCounter.GUI.SensitivityLow")]
        Low,

        [System.ComponentModel.Description("Plugins.QueueCounter.GUI.SensitivityMed")]
        Medium,

        [System.ComponentModel.Description("Plugins.QueueCounter.GUI.SensitivityHigh")]
        High,

        [System.ComponentModel.Description("Plugins.QueueCounter.GUI.SensitivityMax")]
        Maximum
    }
}
