/*
 * Five detector sensitivity levels from Minimum to Maximum, numbered zero to four in order, so
 * comparisons follow sensitivity; the default value is Minimum, and descriptions reuse queue
 * counter GUI strings.
 */
using System.ComponentModel;

namespace FaceRecognition.Settings
{
	public enum FaceDetectorSenstivity
	{
	    [Description("Plugins.QueueCounter.GUI.SensitivityMin")]
	    Minimum,

        [Description("Plugins.QueueCounter.GUI.SensitivityLow")]
        Low,

        [Description("Plugins.QueueCounter.GUI.SensitivityMed")]
        Medium,

        [Description("Plugins.QueueCounter.GUI.SensitivityHigh")]
        High,

        [Description("Plugins.QueueCounter.GUI.SensitivityMax")]
        Maximum
	}
}
