/*
 * Holds the report's channel choice and time interval. InitializeChannelTree must run before
 * IsSearchReady or GrubChannels, because both read the tree builder it creates. Only checked
 * camera nodes count as selected channels.
 */
using System;
using System.Collections.Generic;
using rm=PlateRecognition.Common.LocalizationManager;
using GUISDK;
using PlateRecognition.Client.Common;
using GUISDK.Reports;
using Gardalor;


namespace PlateRecognition.Client.Report
{
    internal partial class CarReportSettings
    {
        private CheckableChannelTreeBuilder _channelsTreeBuilder;

        public CarReportSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the tree from the configuration root with the plugin's allowed channels, checks
        /// all of them and expands every node.
        /// </summary>
        public void InitializeChannelTree(ICarContext carContext)
        {
            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            var root = carContext.PluginToolSet.ConfigReader.RootSecObjectDescription;

            var cameraChannels = CarUtils.GetAllowedPluginChannels(root);

            _channelsTreeBuilder.BuildChannelsTree(ChannelsTree, root, cameraChannels, false);
            _channelsTreeBuilder.SetCheckedChannelsByGuid(cameraChannels);

            ChannelsTree.ExpandAllTree(true);
        }

        /// <summary>
        /// Fails with a localized exception when no camera is checked; on success the exception is
        /// null.
        /// </summary>
        public bool IsSearchReady(out ReportBuildingException exception)
        {
            var checkedChannels = GetCheckedChannelsList();

            if (checkedChannels.Count <= 0)
            {
                exception = new ReportBuildingException(rm.LocManager.Translate("GUI.Report.MessageNoChannels"));
                return false;
            }
            exception = null;
            return true;
        }

        /// <summary>
        /// Refreshes the interval selector's time before returning the checked cameras as a strict
        /// selection.
        /// </summary>
        public SelectedItemsStrict<Guid> GrubChannels()
        {
            DateTimeIntervalSelector.UpdateTime();

            return SelectedItemsStrict<Guid>.CreateStrictSelective(GetCheckedChannelsList());
        }

        private List<Guid> GetCheckedChannelsList()
        {
            var channels = _channelsTreeBuilder.GetCheckedChannels(null);
            var channelsList = new List<Guid>();

            foreach (var channel in channels)
            {
                // Other checked node types, such as containers, are skipped.
                if (channel.TreeItemType == TreeItemType.Camera)
                {
                    var tmp = channel;
                    channelsList.Add(tmp.Description.Id);
                }
            }

            return channelsList;
        }
    }
}
