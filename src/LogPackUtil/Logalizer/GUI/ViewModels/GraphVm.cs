/*
 * Drives a plot view from loaded application logs. SetAppLogsStorage takes an AppLogsStorage,
 * builds the GUID list from its binary logs and splits its plot types into three option lists
 * (performance, archive binary and channel), then sets each group's header depending on whether
 * that list is empty. DrawPlotCommand runs Plot, which gathers the checked options from all three
 * lists, filters the storage's logging sessions by the shared date/time filter and the selected
 * GUID, and replaces PlotModel with one built by PlotDataFormer. Plot relies on the storage set by
 * SetAppLogsStorage, which the constructor does not set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Gardalor.GUI;
using RelayCommand = GUISDK.Controls.RelayCommand;
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Analytics.Filters;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.GUI.DrawingPlots;
using LogPackUtil.Logalizer.GUI.FilterViewModels;
using LogPackUtil.Logalizer.GUI.InfoObjects;
using GraphVmStrings = Localization.Strings.LogPackUtil.GraphVm;
using OxyPlot;
using PlotType = LogPackUtil.Logalizer.Common.Enums.PlotType;

namespace LogPackUtil.Logalizer.GUI.ViewModels
{
    internal class GraphVm : BaseViewModel
    {
        private readonly PlotDataFormer _plotDataFormer;
        /// <summary>
        /// Not readonly because each SetAppLogsStorage call replaces it; Plot reads its
        /// LoggingSessions.
        /// </summary>
        private AppLogsStorage _appLogsStorage;
        private readonly DateTimeFilterVm _dateTimeFilterVm;
        /// <summary>
        /// Created on the first read of DrawPlotCommand and reused after that.
        /// </summary>
        private ICommand _drawPlotCommand;

        public List<PlotInfoVm> PerformanceInfos
        {
            get { return NotifyPropertyGet(() => PerformanceInfos); }
            set { NotifyPropertySet(() => PerformanceInfos, value); }
        }

        public List<PlotInfoVm> ArchCountersInfos
        {
            get { return NotifyPropertyGet(() => ArchCountersInfos); }
            set { NotifyPropertySet(() => ArchCountersInfos, value); }
        }

        public List<PlotInfoVm> ChannelInfoInfos
        {
            get { return NotifyPropertyGet(() => ChannelInfoInfos); }
            set { NotifyPropertySet(() => ChannelInfoInfos, value); }
        }

        public string PerformancePlotInfosHeader
        {
            get { return NotifyPropertyGet(() => PerformancePlotInfosHeader); }
            set { NotifyPropertySet(() => PerformancePlotInfosHeader, value); }
        }

        public string ArchivePlotInfosHeader
        {
            get { return NotifyPropertyGet(() => ArchivePlotInfosHeader); }
            set { NotifyPropertySet(() => ArchivePlotInfosHeader, value); }
        }

        public string ChannelsInfoPlotInfosHeader
        {
            get { return NotifyPropertyGet(() => ChannelsInfoPlotInfosHeader); }
            set { NotifyPropertySet(() => ChannelsInfoPlotInfosHeader, value); }
        }

        /// <summary>
        /// Visible only after a load that found channel plot options; ResetGui hides it again on
        /// every load.
        /// </summary>
        public Visibility BinaryLogsFound
        {
            get { return NotifyPropertyGet(() => BinaryLogsFound); }
            set { NotifyPropertySet(() => BinaryLogsFound, value); }
        }

        public ObservableCollection<GuidInfoVm> Guids
        {
            get { return NotifyPropertyGet(() => Guids); }
            set { NotifyPropertySet(() => Guids, value); }
        }

        /// <summary>
        /// Never set to null by this class: an empty GuidInfoVm is used when no GUIDs exist, and
        /// its Guid is what Plot passes to IdFilter.
        /// </summary>
        public GuidInfoVm SelectedGuid
        {
            get { return NotifyPropertyGet(() => SelectedGuid); }
            set { NotifyPropertySet(() => SelectedGuid, value); }
        }

        public PlotModel PlotModel
        {
            get { return NotifyPropertyGet(() => PlotModel); }
            set { NotifyPropertySet(() => PlotModel, value); }
        }

        public PlotController PlotController
        {
            get { return NotifyPropertyGet(() => PlotController); }
            set { NotifyPropertySet(() => PlotController, value); }
        }

        public GraphVm(DateTimeFilterVm dateTimeFilterVm)
        {
            _dateTimeFilterVm = dateTimeFilterVm;

            _plotDataFormer = new PlotDataFormer();
            PlotModel = new PlotModel();
            var plotControllerFactory = new PlotControllerFactory();
            PlotController = plotControllerFactory.GetConfiguredPlotController();

            PerformanceInfos = new List<PlotInfoVm>();
            ArchCountersInfos = new List<PlotInfoVm>();
            ChannelInfoInfos = new List<PlotInfoVm>();

            PerformancePlotInfosHeader = GraphVmStrings.DefaultPerformanceHeader;
            ArchivePlotInfosHeader = GraphVmStrings.DefaultArchiveHeader;
            ChannelsInfoPlotInfosHeader = GraphVmStrings.DefaultChannelsInfoHeader;
            // Stays hidden until a storage with channel plot options is loaded.
            BinaryLogsFound = Visibility.Hidden;

            SelectedGuid = new GuidInfoVm();
        }

        public ICommand DrawPlotCommand
        {
            get { return _drawPlotCommand ?? (_drawPlotCommand = new RelayCommand(Plot)); }
        }

        public void SetAppLogsStorage(AppLogsStorage appLogsStorage)
        {
            // Order matters: the old plot and headers are cleared first, the lists are rebuilt
            // from the new storage, and TuneGui then picks headers from those new lists.
            ResetGui();

            _appLogsStorage = appLogsStorage;
            var guids = _appLogsStorage.GetGuidsFromBinaryLogs();
            Guids = GetInfos(guids);
            // The first GUID is preselected so a plot can be drawn without choosing one.
            SelectedGuid = Guids.Count > 0 ? Guids.First() : new GuidInfoVm();

            var plotTypes = _appLogsStorage.GetPlotTypes();

            // One set of plot types is split by log container; each list is replaced by a new
            // instance rather than changed in place.
            var plotTypeInfos = PlotHelper.GetPlotInfos(plotTypes, LogContainer.Performance);
            PerformanceInfos = new List<PlotInfoVm>(plotTypeInfos);

            var archPlotTypeInfos = PlotHelper.GetPlotInfos(plotTypes, LogContainer.ArchiveBinary);
            ArchCountersInfos = new List<PlotInfoVm>(archPlotTypeInfos);

            plotTypeInfos = PlotHelper.GetPlotInfos(plotTypes, LogContainer.Channel);
            ChannelInfoInfos = new List<PlotInfoVm>(plotTypeInfos);

            TuneGui();
        }

        private ObservableCollection<GuidInfoVm> GetInfos(IEnumerable<string> guids)
        {
            var infos = new ObservableCollection<GuidInfoVm>();

            foreach (var guid in guids)
            {
                // Display text is the mapped name (or the guid itself) plus the first eight
                // characters, e.g. "Name (0123abcd...)"; a guid shorter than eight characters
                // makes Substring throw.
                var nameGuid = string.Format("{0} ({1}...)", ChannelIdMapper.Instance.GetNameOrGuid(guid), guid.Substring(0, 8));
                var info = new GuidInfoVm(guid, nameGuid);
                infos.Add(info);
            }

            return infos;
        }

        private void ResetPlotModel()
        {
            // Series are cleared on the old model before a fresh model takes its place.
            PlotModel.Series.Clear();
            PlotModel = new PlotModel();
        }

        private void ResetGui()
        {
            ResetPlotModel();
            BinaryLogsFound = Visibility.Hidden;
            // The chained assignment blanks all three headers until TuneGui sets them.
            PerformancePlotInfosHeader =
                ArchivePlotInfosHeader =
                ChannelsInfoPlotInfosHeader = string.Empty;
        }

        private void TuneGui()
        {
            PerformancePlotInfosHeader = PerformanceInfos.Any() ? GraphVmStrings.PerformanceFoundHeader : GraphVmStrings.PerformanceNotFoundHeader;
            ArchivePlotInfosHeader = ArchCountersInfos.Any() ? GraphVmStrings.ArchiveFoundHeader : GraphVmStrings.ArchiveNotFoundHeader;
            // BinaryLogsFound is only ever made visible here; without channel options it keeps the
            // Hidden value ResetGui gave it.
            if (ChannelInfoInfos.Any())
            {
                ChannelsInfoPlotInfosHeader = GraphVmStrings.ChannelsInfoFoundHeader;
                BinaryLogsFound = Visibility.Visible;
            }
            else
                ChannelsInfoPlotInfosHeader = GraphVmStrings.ChannelsInfoNotFoundHeader;
        }

        private void Plot(object obj)
        {
            var infos = new List<PlotInfoVm>();
            infos.AddRange(PerformanceInfos);
            infos.AddRange(ArchCountersInfos);
            infos.AddRange(ChannelInfoInfos);
            // Options from the three groups are pooled, and only checked ones are drawn.
            var chosenInfos = infos.Where(info => info.IsChecked).ToList();

            // With nothing checked the current PlotModel is left as it is.
            if (!chosenInfos.Any()) return;

            // Every chosen option gets the same two filters: the date/time range from the shared
            // filter view model and the selected GUID.
            var filters = new List<Common.Interfaces.IFilter>()
                {
                    _dateTimeFilterVm.GetIFilter(),
                    new IdFilter(SelectedGuid.Guid)
                };

            // Yields one plot per checked option, ordered performance, archive, then channel
            // options.
            var plots = chosenInfos.ConvertAll(info => info.GetPlot(_appLogsStorage.LoggingSessions, filters)).ToList();
            // Scrolling is turned on before the model is built.
            _plotDataFormer.CanScrolling(true);
            // A new model replaces the old one, so the view picks up the change through the
            // property.
            PlotModel = _plotDataFormer.GetPlotModel(plots);
        }
    }
}
