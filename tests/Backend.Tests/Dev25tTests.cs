using System;
using System.Collections.Generic;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev25t (session 16): the Axis PTZ camera's optics (006's MideDor/OpticsSetup:
    // zoom and focus through /axis-cgi/opticssetup.cgi) on its device command interface IStringStorage, answered with
    // the camera's own poll reply.
    [Collection("LogFacade.LogManager")]
    public class Dev25tTests
    {
        // The camera's side of IStringStorage: the poll answered with its optics positions, every command kept in order.
        private sealed class AxisCamera : IStringStorage
        {
            public readonly List<string> Commands = new List<string>();
            public string PollReply;

            public string ReadValueOrDefault(string key, string defaultValue) { throw new NotSupportedException(); }

            public string ReadValue(string key)
            {
                Commands.Add("GET " + key);
                return key.EndsWith("&monitor=poll", StringComparison.Ordinal) ? PollReply : null;
            }

            public void WriteValue(string key, string value) { throw new NotSupportedException(); }

            public void Remove(string key) { Commands.Add("GET " + key); }

            public string PostAndRead(string url, string data) { throw new NotSupportedException(); }

            public void PostAsync(string url, string data) { throw new NotSupportedException(); }
        }

        [Fact]
        public void OpticsSetupPollsTheCameraAndStepsZoomAndFocusFromItsPositions()
        {
            var camera = new AxisCamera { PollReply = "zoomPosition=\"0.50\" focusPosition=\"0.50\"" };

            var optics = MideDor.OpticsSetup.Create("1", camera);

            Assert.True(optics.SupportsZoom);
            Assert.True(optics.SupportsFocus);
            optics.ZoomBy(50);   // [-100..100] onto [-0.5..0.5]: +0.25
            optics.ZoomBy(100);  // +0.5 from 0.75, held at the top of [0..1]
            optics.FocusBy(-100);

            const string cgi = "GET /axis-cgi/opticssetup.cgi?source=1";
            Assert.Equal(new[]
            {
                cgi + "&monitor=poll",
                cgi + "&azoom=0.75",
                cgi + "&azoom=1",
                cgi + "&afocus=0",
            }, camera.Commands);
        }

        [Fact]
        public void OpticsSetupSendsNoFocusCommandToACameraWithoutFocusPosition()
        {
            // A fixed-focus camera reports only its zoom: focus steps and autofocus send nothing.
            var camera = new AxisCamera { PollReply = "zoomPosition=\"0.25\"" };

            var optics = MideDor.OpticsSetup.Create("2", camera);
            optics.FocusBy(10);
            optics.AutoFocus();

            Assert.True(optics.SupportsZoom);
            Assert.False(optics.SupportsFocus);
            Assert.Equal(new[] { "GET /axis-cgi/opticssetup.cgi?source=2&monitor=poll" }, camera.Commands);
        }
    }
}
