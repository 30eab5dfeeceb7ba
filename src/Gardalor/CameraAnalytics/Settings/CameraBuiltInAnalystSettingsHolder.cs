using System.Collections.Generic;

namespace Gardalor.CameraAnalytics.Settings
{
    /// <summary>
    /// The settings of a camera's own analysts, kept by the channel as JSON with their $type names (065's channel
    /// settings adapter writes it, 108's FaceTemperatureUtils and 111's BuiltInCameraSettingsProvider read it).
    /// </summary>
    public class CameraBuiltInAnalystSettingsHolder
    {
        public List<CameraBuiltInAnalystSettings> CameraBuiltInAnalystsSettings { get; set; }
    }

    /// <summary>(CameraBuiltInAnalystSettings is 003's.) A thermal camera's face temperature measurement: the temperature from which a face raises the alarm.</summary>
    public class ThermalMeasurementSettings : CameraBuiltInAnalystSettings
    {
        public float CameraMaxFaceTemperatureDegreesCelsiusSetting { get; set; }
    }
}
