using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.GUI.Report;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part heat10: 019's heat map report (HeatMapsReport, its settings screens) comes in. The report and its
    // screens hold WPF-typed fields, and the days of the week are WPF-backed combo items, so the report's request is
    // followed through its settings' view model, HeatMapsReportSettingsViewModel, on the paths the report checks
    // before it builds: the view model turns the settings into the heat map's search criteria or says what is wrong.
    public class Heat10Tests
    {
        [Fact]
        public void HeatMapReportRefusesHoursEndingBeforeTheyStart()
        {
            var settings = new HeatMapsReportSettingsViewModel(new ClientTools()) { HoursFromString = "18", HoursToString = "6" };
            var errors = new List<string>();
            settings.ExeptionOccured += errors.Add;

            var request = settings.FillRequest(Guid.NewGuid(), new List<Guid>(), DateTime.UtcNow.AddHours(-1), DateTime.UtcNow);

            Assert.Null(request);
            Assert.Equal(new[] { Localization.Strings.Plugins.HeatMaps.HeatMapWrongRequestSettings }, errors);
        }

        [Fact]
        public void HeatMapReportRefusesAPeriodEndingBeforeItStarts()
        {
            var settings = new HeatMapsReportSettingsViewModel(new ClientTools());
            var errors = new List<string>();
            settings.ExeptionOccured += errors.Add;

            var request = settings.FillRequest(Guid.NewGuid(), new List<Guid>(), DateTime.UtcNow, DateTime.UtcNow.AddHours(-1));

            Assert.Null(request);
            Assert.Equal(new[] { Localization.Strings.Plugins.HeatMaps.BeginTimeMoreThanFinishTime }, errors);
        }

        private sealed class ClientTools : IPluginClientToolSet
        {
            public IArchiveEventsReader ArchiveEventsReader => null;
            public IToStringConverter ToStringConverter => null;
            public IImageResizer ImageResizer => null;
            public bool CanUseDatabase => false;
            public bool CanUseReports => true;
            public bool CanAccessEditingAnalystPluginsInClient => false;
            public IPluginsConfigReader ConfigReader => null;
            public IInteractionController InteractionController => null;
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command) => new Dictionary<Guid, object>();
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) { }
        }
    }
}
