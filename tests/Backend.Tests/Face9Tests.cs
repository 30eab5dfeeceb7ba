using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using FaceRecognition;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xunit;

namespace Backend.Tests
{
    // Issue 42 (part face9): the client's face context reads a channel's alarm temperature through 108's
    // FaceTemperatureUtils from the camera analysts' settings the channel keeps as JSON ($type names checked first).
    public class Face9Tests
    {
        private static string ThermalJson(float degrees)
        {
            var holder = new CameraBuiltInAnalystSettingsHolder
            {
                CameraBuiltInAnalystsSettings = new List<CameraBuiltInAnalystSettings>
                {
                    new CameraBuiltInAnalystSettings(),
                    new ThermalMeasurementSettings { CameraMaxFaceTemperatureDegreesCelsiusSetting = degrees }
                }
            };
            return JsonConvert.SerializeObject(holder, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        }

        [Fact]
        public void ChannelsThermalSettingsGiveTheAlarmTemperature()
        {
            var channel = new SecChannel { CameraBuiltInAnalystSettingsJson = ThermalJson(38.2f) };

            Assert.Equal(38.2f, FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(channel));
            Assert.Equal(37.5f, FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(new SecChannel()));
        }

        [Fact]
        public void AForeignTypeNameInTheSettingsIsRefusedAndTheDefaultKept()
        {
            var json = ThermalJson(39f).Replace(", Backend\"", ", mscorlib\"");
            var channel = new SecChannel { CameraBuiltInAnalystSettingsJson = json };

            Assert.Contains("mscorlib", json);
            Assert.Equal(37.5f, FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(channel));
        }
    }
}
