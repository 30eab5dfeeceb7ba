using System;
using System.Collections.Generic;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 30, 24), part devGO3 (session 15): the Axis camera's IR light control (006's LightController) on
    // its device command interface IStringStorage, answered with the camera's own replies: its parameter list and its
    // light control API's light information.
    [Collection("LogFacade.LogManager")]
    public class DevGO3Tests
    {
        // The camera's side of IStringStorage: GETs answered from its parameter list, POSTs to the light control API
        // answered with its lights; every command is kept in the order it came.
        private sealed class AxisCamera : IStringStorage
        {
            public readonly List<string> Commands = new List<string>();
            public string Parameters;
            public string LightInformation;

            public string ReadValueOrDefault(string key, string defaultValue) { throw new NotSupportedException(); }

            public string ReadValue(string key)
            {
                Commands.Add("GET " + key);
                return key == "/axis-cgi/param.cgi?action=list" ? Parameters : null;
            }

            public void WriteValue(string key, string value) { throw new NotSupportedException(); }

            public void Remove(string key) { Commands.Add("GET " + key); }

            public string PostAndRead(string url, string data)
            {
                Commands.Add("POST " + url + " " + data);
                return url == "/axis-cgi/lightcontrol.cgi" && data.Contains("getLightInformation") ? LightInformation : null;
            }

            public void PostAsync(string url, string data) { Commands.Add("POST " + url + " " + data); }
        }

        private const string Lights =
            "{\"apiVersion\":\"1.0\",\"method\":\"getLightInformation\",\"data\":{\"items\":[" +
            "{\"lightID\":\"led0\",\"lightType\":\"IR\",\"enabled\":true,\"synchronizeDayNightMode\":true,\"lightState\":false}," +
            "{\"lightID\":\"led1\",\"lightType\":\"White\",\"enabled\":true,\"synchronizeDayNightMode\":true,\"lightState\":false}]}}";

        [Fact]
        public void LightControllerFindsTheIrCutFilterAndSwitchesTheCamerasIrLights()
        {
            var camera = new AxisCamera
            {
                Parameters = "root.Brand.ProdNbr=Q6045-E\nroot.ImageSource.I0.DayNight.IrCutFilter=auto\nroot.PTZ.Various.V1.IrCutFilter=auto\n",
                LightInformation = Lights,
            };

            var controller = LightController.Create("1", camera);

            Assert.True(controller.IsEnabled);
            controller.ActivateLight();
            controller.DeactivateLight();

            const string cgi = "/axis-cgi/lightcontrol.cgi ";
            Assert.Equal(new[]
            {
                "GET /axis-cgi/param.cgi?action=list",
                "POST " + cgi + "{\"apiVersion\":\"1.0\", \"method\":\"getLightInformation\"}",
                "POST " + cgi + "{\"apiVersion\":\"1.0\",\"method\":\"enableLight\",\"params\":{\"lightID\":\"led0\"}}",
                // The image source's filter (channel 1 is I0) takes yes/no: off for the IR light, on again after.
                "GET /axis-cgi/param.cgi?action=update&ImageSource.I0.DayNight.IrCutFilter=no",
                "POST " + cgi + "{\"apiVersion\":\"1.0\",\"method\":\"activateLight\",\"params\":{\"lightID\":\"led0\"}}",
                "GET /axis-cgi/param.cgi?action=update&ImageSource.I0.DayNight.IrCutFilter=yes",
                "POST " + cgi + "{\"apiVersion\":\"1.0\",\"method\":\"deactivateLight\",\"params\":{\"lightID\":\"led0\"}}",
            }, camera.Commands);
        }

        [Fact]
        public void LightControllerStaysOffWhenTheCameraHasNoLightControlApi()
        {
            // An older camera answers the light API with an error page, not JSON: no light command is ever sent.
            var camera = new AxisCamera
            {
                Parameters = "root.PTZ.Various.IrCutFilter=on\n",
                LightInformation = "<html><body>404 Not Found</body></html>",
            };

            var controller = LightController.Create("2", camera);

            Assert.False(controller.IsEnabled);
            controller.ActivateLight();
            Assert.Equal(2, camera.Commands.Count);
        }
    }
}
