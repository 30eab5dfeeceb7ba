using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using GUISDK;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using PosTerminalStandIn;
using ProWatchHubStandIn;
using Xunit;
using ZallerenServerStandIn;

namespace Backend.Tests
{
    // 074's POS terminal plug-in, loaded by the server's PluginFactory, registers its processor, its visualizer and its
    // receipt journal's menu item for the processor's id, and sets up its log; the processor, made by the host and
    // started with a channel's settings, reads the terminal's printer port (the stand-in stubs/PosTerminal on
    // 127.0.0.1), drops the ESC/POS commands, and raises each row and each finished receipt. The receipt journal reads
    // the archived receipts, and the settings window's view model tests the connection to the terminal.
    public class PosTerminalPluginTests
    {
        private static string Field(RawEvent e, string name) => (string)e?.GetType().GetField(name).GetValue(e);

        [Fact]
        public void PrintedReceiptBecomesRowAndReceiptEvents()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var processorId = new Guid("87054AD1-6EC0-4CD0-8DBC-FDF8D9D29B8C");
            Assert.Equal(new[] { processorId }, host.RTVisualizers.Single(v => v.Key.Name == "PosTerminalVisualizer").Value);
            Assert.Equal(new[] { processorId }, host.MenuItems.Single(m => m.Key.Name == "ReceiptJournalMenuItem").Value);
            var library = typeof(EventProcessor).Assembly;
            var settingsType = library.GetType("PosTerminalPlugin.Settings.PosTerminalChannelSettings");
            var events = new BlockingCollection<RawEvent>();
            using (var terminal = new PosTerminal())
            {
                var settings = Activator.CreateInstance(settingsType);
                settingsType.GetProperty("Port").SetValue(settings, terminal.Port);
                settingsType.GetProperty("ReceiptStartingSubstrings").SetValue(settings, new System.Collections.Generic.List<string> { "RECEIPT" });
                settingsType.GetProperty("ReceiptEndingSubstrings").SetValue(settings, new System.Collections.Generic.List<string> { "TOTAL" });
                var processor = host.CreateEventProcessor(processorId);
                processor.GenerateEvent = (e, alarm) => events.Add(e);
                processor.Initialize(new PluginSettings { channelSpecificSettings = settings });
                try
                {
                    terminal.Print(Encoding.UTF8.GetBytes("RECEIPT 17\r\n\u001BE\u0001MILK 1.00\r\nTOTAL 1.00\r\n"));
                    var raised = Enumerable.Range(0, 4).Select(_ => { events.TryTake(out var e, 20000); return e; }).ToList();
                    Assert.Equal(new[] { "RECEIPT 17", "MILK 1.00", "TOTAL 1.00" },
                        raised.Take(3).Select(e => Field(e, "ReceiptRow")));
                    Assert.Equal("PosTerminalFinishedReceiptEvent", raised[3].GetType().Name);
                    Assert.Equal("RECEIPT 17\nMILK 1.00\nTOTAL 1.00", Field(raised[3], "ReceiptText"));
                }
                finally
                {
                    processor.Dispose();
                }
            }
        }

        // The journal's menu item, as the host registered it, is active only while some enabled channel runs the
        // terminal's processor.
        [Fact]
        public void JournalMenuItemIsActiveOnlyWhileAnEnabledChannelRunsTheTerminal()
        {
            var processorId = new Guid("87054AD1-6EC0-4CD0-8DBC-FDF8D9D29B8C");
            var type = PluginFactory.GetDeviceRegistry().MenuItems.Single(m => m.Value.Contains(processorId)).Key;
            var item = (Gardalor.GUI.IClientPluginMenuItem)Activator.CreateInstance(type, true);
            var disabled = new SecChannel { IsDisabled = true };
            disabled.AttachedEventProcessors.Add(processorId);
            var tools = new Tools { Channels = { disabled, new SecChannel() } };
            Assert.False(item.HasActivePlugins(tools));
            tools.Channels[1].AttachedEventProcessors.Add(processorId);
            Assert.True(item.HasActivePlugins(tools));
        }

        // The receipt journal's pages (ReceiptArchiveProvider): the finished receipts the archive holds for the checked
        // channels, each with its channel's name; a receipt of a channel no longer configured is skipped, and a short
        // page ends the request at the archive's edge.
        [Fact]
        public void JournalListsTheArchivedReceiptsOfConfiguredChannels()
        {
            var library = typeof(EventProcessor).Assembly;
            var receipt = library.GetType("PosTerminalPlugin.EventsReceiving.Events.PosTerminalFinishedReceiptEvent");
            var till = new SecChannel { Id = Guid.NewGuid(), Name = "Till 1" };
            var gone = Guid.NewGuid();
            var tools = new Tools { Channels = { till } };
            foreach (var (channel, text) in new[] { (till.Id, "RECEIPT 1"), (gone, "RECEIPT 2") })
                tools.Events.Add(new ArchivedEvent { ChannelId = channel, RawEvent = (RawEvent)Activator.CreateInstance(receipt, DateTime.Now, text) });
            var filter = Activator.CreateInstance(library.GetType("ReceiptsFilterOptions"), false, DateTime.Now, DateTime.Now, true, false,
                new string[0], new[] { till.Id, gone });
            var provider = (IScrollableListViewArchiveProvider)Activator.CreateInstance(library.GetType("ReceiptArchiveProvider"), tools, filter);
            var items = new List<IScrollableListViewItem>();
            var ends = new BlockingCollection<StatusOfArchiveRequest>();
            provider.NewItemsFromArchive += items.AddRange;
            provider.EndOfItems += ends.Add;

            provider.GetArchiveItemsSortByDesc(null, 25);

            Assert.True(ends.TryTake(out var status, 20000));
            Assert.Equal(StatusOfArchiveRequest.BeginOrEndOfArchive, status);
            var item = Assert.Single(items);
            Assert.Equal(new object[] { "Till 1", till.Id, "RECEIPT 1" },
                new[] { "ChannelName", "ReceiptId", "ReceiptText" }.Select(n => item.GetType().GetProperty(n).GetValue(item)));
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        private sealed class Tools : IPluginClientToolSet, IPluginsConfigReader, IArchiveEventsReader
        {
            public List<IArchiveEvent> Events { get; } = new List<IArchiveEvent>();
            public List<SecChannel> Channels { get; } = new List<SecChannel>();
            public IEnumerable<SecChannel> GetChannels() => Channels;
            public ISecObjectDescription RootSecObjectDescription { get { return new ConfigRootDescription(GetChannels()); } }
            public Guid GetServerIdByChannel(Guid channelId) { throw new NotSupportedException(); }
            public string GetServerName(Guid serverId) { throw new NotSupportedException(); }
            public Guid GetSystemIdByServer(Guid serverId) { throw new NotSupportedException(); }
            public string GetSystemName(Guid systemId) { throw new NotSupportedException(); }
            public IPluginsConfigReader ConfigReader => this;
            public IInteractionController InteractionController => throw new NotSupportedException();
            public IArchiveEventsReader ArchiveEventsReader => this;
            public IToStringConverter ToStringConverter => throw new NotSupportedException();
            public Gardalor.IImageResizer ImageResizer => throw new NotSupportedException();
            public bool CanUseDatabase => true;
            public bool CanUseReports => true;
            public bool CanAccessEditingAnalystPluginsInClient => true;
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command) => throw new NotSupportedException();
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) => throw new NotSupportedException();
            public bool ConfigExists => true;
            public SecChannel FindChannel(Guid channelId) => Channels.FirstOrDefault(c => c.Id == channelId);
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) => throw new NotSupportedException();
            public object FindGeneralPluginSettings(Guid pluginId) => throw new NotSupportedException();
            public IEnumerable<IPlanDescription> GetPlans() => throw new NotSupportedException();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) => throw new NotSupportedException();
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) => throw new NotSupportedException();
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) => throw new NotSupportedException();
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest) => throw new NotSupportedException();

            // The stored events of the asked type on the asked channels, a page at most.
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p) => new FindSpecialEventsResult(null,
                Events.Where(e => p.SelectedChannels.Contains(e.ChannelId) && e.RawEvent.GetType().GUID == p.SelectedEventTypeId).Take(p.Limit).ToArray());
        }

        // 074: the terminal's printer port takes the connection; once the terminal is gone the test fails.
        [Fact]
        public void PosConnectionTestConnectsToTheTerminal()
        {
            PluginFactory.GetDeviceRegistry();
            var settings = new PosTerminalPlugin.Settings.PosTerminalChannelSettings { Address = "127.0.0.1" };
            PosConnectionTestViewModel viewModel;
            using (var terminal = new PosTerminal())
            {
                settings.Port = terminal.Port;
                viewModel = new PosConnectionTestViewModel(settings);
                viewModel.TestConnectionCommand.Execute(null);
                ZallerenPluginTests.WaitFor(() => viewModel.ConnectionStatus != null);
                Assert.Equal("OK", viewModel.ConnectionStatus);
            }
            viewModel = new PosConnectionTestViewModel(settings);
            viewModel.TestConnectionCommand.Execute(null);
            ZallerenPluginTests.WaitFor(() => viewModel.ConnectionStatus != null);
            Assert.NotEqual("OK", viewModel.ConnectionStatus);
        }

        // 074's reader keeps logging a command across a short read that ends the batch: the next read goes on with the
        // command's bytes.
        [Fact]
        public void ReaderLogsACommandAcrossAShortRead()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var terminal = new System.Net.Sockets.TcpClient("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port))
                using (var server = listener.AcceptTcpClient())
                {
                    var reader = new BufferedStreamReader(server.GetStream());
                    terminal.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
                    Assert.True(reader.Advance());
                    reader.BeginCommand("command");
                    Assert.True(reader.Advance());
                    Assert.True(reader.Advance());
                    Assert.False(reader.Advance());
                    terminal.GetStream().Write(new byte[] { 4 }, 0, 1);
                    Assert.True(reader.Advance());
                    Assert.Contains(Convert.ToBase64String(new byte[] { 2, 3 }), reader.EndCommand("end"));
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
