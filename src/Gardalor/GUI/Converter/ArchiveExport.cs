using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Gardalor.Config;
using Gardalor.GUI.Security.DigitalSignature;
using GUISDK;

namespace Gardalor.GUI.Converter
{
    /// <summary>The channels an export offers (all) and those chosen at first, with each channel's sound switch.</summary>
    public class GridArchiveExportParams
    {
        public GridArchiveExportParams(List<Guid> defaultSelectedIds, List<Guid> channelIds, Dictionary<Guid, bool> soundEnabled)
        {
            DefaultSelectedIds = defaultSelectedIds;
            ChannelIds = channelIds;
            SoundEnabled = soundEnabled;
        }

        public List<Guid> DefaultSelectedIds { get; private set; }
        public List<Guid> ChannelIds { get; private set; }
        public Dictionary<Guid, bool> SoundEnabled { get; private set; }
    }

    /// <summary>
    /// The export of an archive fragment (033's player opens it in a window): the channels offered, the chosen ones
    /// and the span are shown; the video writer (AVI encoding) is in no file of the source, so nothing is written.
    /// </summary>
    public class ArchiveExport : UserControl
    {
        private readonly IArchiveIntervalsProvider _archiveIntervalsProvider;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private readonly IMultiServerConfigReader _multiServerConfigReader;
        private readonly IDigitalSignatureService _digitalSignatureService;
        private readonly IUserInteractiveService _userInteractiveService;

        public ArchiveExport(IArchiveIntervalsProvider archiveIntervalsProvider, IChannelsConfigReader channelsConfigReader,
            IMultiServerConfigReader multiServerConfigReader, IDigitalSignatureService digitalSignatureService, IUserInteractiveService userInteractiveService)
        {
            _archiveIntervalsProvider = archiveIntervalsProvider;
            _channelsConfigReader = channelsConfigReader;
            _multiServerConfigReader = multiServerConfigReader;
            _digitalSignatureService = digitalSignatureService;
            _userInteractiveService = userInteractiveService;
        }

        public DateTime FromTimeUtc { get; private set; }
        public DateTime ToTimeUtc { get; private set; }
        public List<SecChannel> Channels { get; private set; }

        public void Initialize(ArchiveFramesReceiverFabric framesReceiverFabric, ISecObjectDescription secObject, GridArchiveExportParams exportParams,
            DateTime fromTimeUtc, DateTime toTimeUtc, PluginArchiveViewerInitParam initParams, object owner, bool isRemote)
        {
            FromTimeUtc = fromTimeUtc;
            ToTimeUtc = toTimeUtc;
            Channels = secObject.Channels.Select(channel => channel.ConstructSecChannel()).Where(channel => exportParams.ChannelIds.Contains(channel.Id)).ToList();
            var list = new StackPanel { Margin = new System.Windows.Thickness(10) };
            list.Children.Add(new TextBlock { Text = string.Format("{0:dd.MM.yyyy HH:mm:ss} - {1:dd.MM.yyyy HH:mm:ss}", fromTimeUtc.ToLocalTime(), toTimeUtc.ToLocalTime()) });
            foreach (var channel in Channels)
                list.Children.Add(new CheckBox { Content = channel.Name, IsChecked = exportParams.DefaultSelectedIds.Contains(channel.Id) });
            Content = list;
        }
    }
}
