using System;
using Gardalor;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 24, 29-31), part other16a (session 12): the thermal camera's face capture entry
    // (006_MideDor/src/FaceCapture.cs, FaceCaptureRecord.cs), read from the JSON the camera sends, where the
    // flags come as text.
    public class Other16aTests
    {
        private static Type T(string name) => typeof(PluginFactory).Assembly.GetType(name, true);

        [Fact]
        public void FaceCapture_ReadsTheCamerasTextFlagsAndTemperatures()
        {
            const string json = "{\"uid\":\"7\",\"faces\":[{\"faceId\":3,\"captureEndMark\":\"true\"," +
                "\"faceSnapThermometryEnabled\":\"true\",\"currTemperature\":38.2,\"isAbnomalTemperature\":\"false\"," +
                "\"thermometryUnit\":\"celsius\",\"alarmTemperature\":37.5}]}";

            object capture = JsonConvert.DeserializeObject(json, T("FaceCapture"));
            var faces = (Array)T("FaceCapture").GetProperty("Faces").GetValue(capture);
            object face = faces.GetValue(0);
            Type record = T("FaceCaptureRecord");

            Assert.Equal(3L, record.GetProperty("FaceId").GetValue(face));
            Assert.True((bool)record.GetProperty("CaptureEndMark").GetValue(face));
            Assert.True((bool)record.GetProperty("FaceSnapThermometryEnabled").GetValue(face));
            Assert.False((bool)record.GetProperty("IsAbnomalTemperature").GetValue(face));
            Assert.Equal(38.2, (double)record.GetProperty("CurrTemperature").GetValue(face), 3);
            Assert.Equal(37.5, (double)record.GetProperty("AlarmTemperature").GetValue(face), 3);
        }
    }
}
