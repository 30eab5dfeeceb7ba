using System;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using PeopleCounting.Client.GUI.Configurator;
using Xunit;
using TrackerSettings = Gardalor.Analysis.TrackerNS.ChannelSettings;

namespace Backend.Tests
{
    // Issue 37: the 2D people counting configurator (004's settings editor view model, as the analyst client's ShowSettings
    // makes it from the channel's settings and the client's settings host and reads the edited alert back from it).
    public class People17Tests
    {
        private sealed class Host : ISettingsHost
        {
            public object CommonConfig { get { return null; } }
            public void SetFramesHandler(OnFrameReceivedHandler handler) { }
            public string ServerUrl { get { return "127.0.0.1"; } }
            public object GetAdditionalInfoFromServer() { return null; }
            public object GetAdditionalInfoFromServer(object request) { return null; }
            public ChannelSettingsInfo GetChannelSettingsInfo() { return new ChannelSettingsInfo(); }
        }

        // A line counted by optical flow, its first direction the entry, counts saved hourly in daily files: the user turns
        // the direction round and asks for weekly sums. The alert handed back keeps the method, the line as loaded and the
        // folder, has the other direction, and its file period follows the longer sums (a file never holds less than a sum).
        [Fact]
        public void ConfiguratorHandsBackTheEditedAlert()
        {
            var channel = TrackerSettings.GetDefaultSettings();
            var alert = channel.Alerts[0];
            alert.PCMethod = PeopleCountingMethod.OpticalFlow;
            alert.IsFirstDirectionEnter_PeopleCounting = true;
            alert.Points = new System.Collections.Generic.List<Point> { new Point(0.2, 0.3), new Point(0.8, 0.6) };
            alert.IsSavePCData = true;
            alert.PathToSavedPCData = "/var/tmp/pc";
            alert.SavePCDataDuration = PeopleCountingReportPeriodDuration.Hour;
            alert.SavePCDataUnloadFrequency = PeopleCountingReportPeriodDuration.Day;

            var vm = new PeopleCountingSettingsEditorVm(new PluginSettings { channelSpecificSettings = channel, generalSettings = new GeneralSettings() }, new Host());
            Assert.True(vm.IsOpticalFlowSelected);
            vm.ChangeDirectionCommand.Execute(null);
            vm.SavePCDataDuration = PeopleCountingReportPeriodDuration.Week;

            var edited = vm.GetChannelSettings();
            Assert.Equal(AlertType.PeopleCounting, edited.AlertType);
            Assert.Equal(PeopleCountingMethod.OpticalFlow, edited.PCMethod);
            Assert.False(edited.IsFirstDirectionEnter_PeopleCounting);
            Assert.Equal(new Point(0.2, 0.3), edited.Points[0]);
            Assert.Equal(new Point(0.8, 0.6), edited.Points[1]);
            Assert.True(edited.IsSavePCData);
            Assert.Equal("/var/tmp/pc", edited.PathToSavedPCData);
            Assert.Equal(PeopleCountingReportPeriodDuration.Week, edited.SavePCDataDuration);
            Assert.Equal(PeopleCountingReportPeriodDuration.Week, edited.SavePCDataUnloadFrequency);
            Assert.Empty(vm.GetGeneralSettings().CountingZones);
        }
    }
}
