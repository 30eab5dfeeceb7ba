using System;
using System.Collections.Generic;
using MideDor.DevCon.Axis.Models.Axis_2xxCam.IO;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")]
    public class Devices2Tests
    {
        [Fact]
        public void AxisInputStatusReplyRaisesOnlyChangedInputs()
        {
            var signals = new List<string>();
            var helper = new Axis_2xx_IO_Helper((index, value) => signals.Add(index + "=" + value));

            helper.ProcessAlarmInData("input1=1\r\ninput2=0\r\n");
            Assert.Equal(new[] { "0=1", "1=0" }, signals);

            signals.Clear();
            helper.ProcessAlarmInData("input1=1\r\ninput2=0\r\n");
            Assert.Empty(signals);

            helper.ProcessAlarmInData("input1=0\r\ninput2=0\r\n");
            Assert.Equal(new[] { "0=0" }, signals);
        }

        [Fact]
        public void BadInputStatusReplyKeepsThePreviousStates()
        {
            // The host's camera log receives the parse error, as BasicPlugin.Initialize sets it.
            LogFacade.LogManager = new Gardalor.McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "devices2-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var signals = new List<string>();
            var helper = new Axis_2xx_IO_Helper((index, value) => signals.Add(index + "=" + value));
            helper.ProcessAlarmInData("input1=1\r\n");
            signals.Clear();

            helper.ProcessAlarmInData(null);
            helper.ProcessAlarmInData("input1=99999999999\r\n");
            Assert.Empty(signals);

            helper.ProcessAlarmInData("input1=1\r\n");
            Assert.Empty(signals);
        }

        [Fact]
        public void PanasonicTerminalReplyRaisesInputsThatLeaveTheirLastState()
        {
            var signals = new List<string>();
            var helper = new MideDor.DevCon.Panasonic.Models.IO.PanasonicIPro_IOHelper((index, value) => signals.Add(index + "=" + value), 3);

            // All inputs start inactive; High is inactive, Low active, a missing terminal keeps its state.
            helper.ProcessAlarmInData("terminal1\tI\tLow\r\nterminal2\tI\tHigh\r\n");
            Assert.Equal(new[] { "0=1" }, signals);

            signals.Clear();
            helper.ProcessAlarmInData("terminal1\tI\tHigh\r\nterminal3\tI\tLow\r\n");
            Assert.Equal(new[] { "0=0", "2=1" }, signals);
        }

        [Fact]
        public void JsonInputEventRaisesTheChannelsStartAndStop()
        {
            var signals = new List<string>();
            var helper = new CameraStreaming.DigitalInputsJsonHelper((index, value) => signals.Add(index + "=" + value));
            Func<string, Basic.Data.ByteDataChunk> message = text =>
            {
                byte[] b = System.Text.Encoding.UTF8.GetBytes("xx" + text);
                return new Basic.Data.ByteDataChunk(b, 2, b.Length - 2);
            };

            helper.ProcessAlarmInData(message("{\"Channel\" : 2, \"Event\" : {\"Status\" : \"start\" }, \"Name\" : \"AlarmLocal\"}"));
            Assert.Equal(new[] { "2=1" }, signals);

            signals.Clear();
            helper.ProcessAlarmInData(message("{\"Channel\" : 2, \"Event\" : {\"Status\" : \"Stop\" }, \"Name\" : \"AlarmLocal\"}"));
            // A message without a channel changes nothing.
            helper.ProcessAlarmInData(message("{\"Event\" : {\"Status\" : \"Start\" }, \"Name\" : \"AlarmLocal\"}"));
            Assert.Equal(new[] { "2=0" }, signals);
        }
    }
}
