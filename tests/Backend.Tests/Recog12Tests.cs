using System;
using System.Collections.Generic;
using System.Linq;
using AutoVPRSPlugin.Core.Commands.Database;
using AutoVPRSPlugin.Database;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Recog12Tests
    {
        static readonly Guid VitEngine = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");

        // The client's tool set with three channels carrying the Vit plate engine and one without: the channel a
        // catalogue command reaches answers it through the Vit engine (the other engine answers nothing).
        private sealed class ToolSet : IPluginClientToolSet, IPluginsConfigReader
        {
            public readonly List<SecChannel> Channels = new List<SecChannel>();
            public readonly List<Tuple<Guid, List<Guid>, object>> Sent = new List<Tuple<Guid, List<Guid>, object>>();
            public Func<object, object> Answer;

            public IArchiveEventsReader ArchiveEventsReader { get { return null; } }
            public IPluginsConfigReader ConfigReader { get { return this; } }
            public IInteractionController InteractionController { get { throw new NotSupportedException(); } }
            public IImageResizer ImageResizer { get { return null; } }
            public IToStringConverter ToStringConverter { get { return null; } }
            public bool CanUseDatabase { get { return true; } }
            public bool CanUseReports { get { return true; } }
            public bool CanAccessEditingAnalystPluginsInClient { get { return true; } }
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command)
            {
                Sent.Add(Tuple.Create(pluginId, new List<Guid>(channelIds), command));
                return channelIds.ToDictionary(id => id, id => pluginId == VitEngine ? Answer(command) : null);
            }
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) { }
            public SecChannel FindChannel(Guid channelId) { return Channels.FirstOrDefault(c => c.Id == channelId); }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) { return new PluginSettings(); }
            public object FindGeneralPluginSettings(Guid pluginId) { return null; }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { return Channels; }
            public ISecObjectDescription RootSecObjectDescription { get { return null; } }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
            public Guid GetServerIdByChannel(Guid channelId) { return Guid.Empty; }
            public string GetServerName(Guid serverId) { return "Server 1"; }
            public Guid GetSystemIdByServer(Guid serverId) { return Guid.Empty; }
            public string GetSystemName(Guid systemId) { return "Office"; }
        }

        private static ToolSet Install()
        {
            var toolSet = new ToolSet();
            for (int i = 0; i < 3; i++)
                toolSet.Channels.Add(new SecChannel { Id = Guid.NewGuid(), Name = "gate " + i, AnalyticModules = new List<Guid> { VitEngine } });
            toolSet.Channels.Add(new SecChannel { Id = Guid.NewGuid(), Name = "hall", AnalyticModules = new List<Guid>() });
            PlateRecognitionCommon.HostToolSet = toolSet;
            DatabaseCommandProcessor.HostToolSet = toolSet;
            return toolSet;
        }

        private static void Uninstall()
        {
            PlateRecognitionCommon.HostToolSet = null;
            DatabaseCommandProcessor.HostToolSet = null;
        }

        // The file window's catalogue client (070 DbClient over DatabaseCommandProcessor): the groups are read from one
        // plate channel; a car added there is followed by a reload of the cars' cache on the other two plate channels
        // (not on the channel without a plate engine), tagged with the command's id; a refused change asks no reload.
        [Fact]
        public void CatalogueCommandsReachOnePlateChannelAndChangesReloadTheOthers()
        {
            var toolSet = Install();
            try
            {
                var staff = new DBGroup { Id = Guid.NewGuid(), Name = "Staff" };
                toolSet.Answer = cmd => cmd is GetGroupsCmd ? new GetGroupsCmdResult(new List<DBGroup> { staff })
                    : cmd is GetCarsCmd ? new GetCarsCmdResult(new List<DbCar>(), false)
                    : (object)new CarsCmdResult(true, true);
                Assert.True(DbClient.GroupsReInitialize());
                Assert.Equal(new[] { "Staff" }, DbClient.GetGroups().Select(g => g.Name).ToArray());

                toolSet.Sent.Clear();
                var add = new AddCarsCmd(new List<DbCar> { new DbCar { Id = Guid.NewGuid(), SourcePlateString = "A123BC77" } });
                var result = DatabaseCommandProcessor.Process(add);
                Assert.True(result.IsOk);
                var target = toolSet.Sent.Single(s => s.Item1 == VitEngine && s.Item3 == add).Item2.Single();
                var reloads = toolSet.Sent.Where(s => s.Item3 is ReloadCarsCacheCmd).ToList();
                Assert.All(reloads, s => Assert.Equal(add.Id, ((ReloadCarsCacheCmd)s.Item3).Id));
                var reloaded = reloads.Where(s => s.Item1 == VitEngine).SelectMany(s => s.Item2).OrderBy(id => id).ToArray();
                Assert.Equal(toolSet.Channels.Take(3).Select(c => c.Id).Where(id => id != target).OrderBy(id => id).ToArray(), reloaded);

                toolSet.Sent.Clear();
                toolSet.Answer = cmd => new CarsCmdResult(false, false);
                Assert.False(DatabaseCommandProcessor.Process(new RemoveCarsCmd(new List<Guid> { Guid.NewGuid() })).IsOk);
                Assert.DoesNotContain(toolSet.Sent, s => s.Item3 is ReloadCarsCacheCmd);
            }
            finally
            {
                Uninstall();
            }
        }

        // With no channel carrying a plate engine the command goes nowhere and gets no answer.
        [Fact]
        public void WithoutPlateChannelsNoCommandIsSent()
        {
            var toolSet = Install();
            try
            {
                toolSet.Channels.RemoveRange(0, 3);
                toolSet.Answer = cmd => new GetGroupsCmdResult(new List<DBGroup>());
                Assert.Null(DatabaseCommandProcessor.Process(new GetGroupsCmd()));
                Assert.False(DbClient.GroupsReInitialize());
                Assert.Empty(toolSet.Sent);
            }
            finally
            {
                Uninstall();
            }
        }
    }
}
