/*
 * Builds a text summary and two OxyPlot charts, of processor use and of private memory use, from
 * an AppLogsStorage for display. The constructor keeps the date-time filter view model and starts
 * both charts as empty PlotModels. AnalyzeProblems does all the work in a fixed order: it
 * summarises the records of every session, forms the two plots through PlotInfoVm and
 * PlotDataFormer, and then changes the storage as its last step. Each public property reads and
 * writes through NotifyPropertyGet and NotifyPropertySet.
 */
using System.Collections.Generic;
using System.Linq;
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Analytics.Analyzers;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.Interfaces;
using LogPackUtil.Logalizer.Common.LogRecords;
using LogPackUtil.Logalizer.GUI.DrawingPlots;
using LogPackUtil.Logalizer.GUI.FilterViewModels;
using LogPackUtil.Logalizer.GUI.InfoObjects;
using OxyPlot;
using PlotType = LogPackUtil.Logalizer.Common.Enums.PlotType;

namespace LogPackUtil.Logalizer.GUI.ViewModels
{
    internal class GeneralInfoVm:BaseViewModel
    {
        private readonly GeneralInfoAnalyzer _generalInfoAnalyzer;
        private readonly PlotDataFormer _plotDataFormer;
        private readonly DateTimeFilterVm _dateTimeFilterVm;
        public string GeneralInfo
        {
            get => NotifyPropertyGet(() => GeneralInfo);
            set => NotifyPropertySet(() => GeneralInfo, value);
        }

        public PlotModel ProcPlotModel
        {
            get => NotifyPropertyGet(() => ProcPlotModel);
            set => NotifyPropertySet(() => ProcPlotModel, value);
        }

        public PlotModel MemoryPlotModel
        {
            get => NotifyPropertyGet(() => MemoryPlotModel);
            set => NotifyPropertySet(() => MemoryPlotModel, value);
        }
        /// <summary>
        /// Each PlotInfoVm is fixed to one PlotType and is reused on every call to AnalyzeProblems.
        /// </summary>
        private readonly PlotInfoVm _procUsedPlotInfo = new PlotInfoVm(PlotType.PrivateProcUsed);
        private readonly PlotInfoVm _memoryUsedPlotInfo = new PlotInfoVm(PlotType.PrivateMemoryUsed);

        public GeneralInfoVm(DateTimeFilterVm dateTimeFilterVm)
        {
            _generalInfoAnalyzer = new GeneralInfoAnalyzer();
            _plotDataFormer = new PlotDataFormer();
            _dateTimeFilterVm = dateTimeFilterVm;
            // The empty models mean bindings never see a null chart before the first analysis.
            ProcPlotModel = new PlotModel();
            MemoryPlotModel = new PlotModel();
        }

        /// <summary>
        /// Overwrites GeneralInfo and both plot models, and changes the storage that is passed in,
        /// so a second call on the same storage works on what the first call left.
        /// </summary>
        public void AnalyzeProblems(AppLogsStorage appLogsStorage)
        {
            // Summary text is built from records across every session in the storage.
            var logRecords = appLogsStorage.LoggingSessions.SelectMany(session => session.Records).ToList();
            GeneralInfo = _generalInfoAnalyzer.GetGeneralInfo(logRecords);

            // Scrolling is turned off before any plot model is built by this former.
            _plotDataFormer.CanScrolling(false);

            IReadOnlyCollection<AppLoggingSession> sessions = appLogsStorage.LoggingSessions;

            // Both charts share the same date-time filter taken when analysis runs.
            List<IFilter> filters = new List<IFilter>() {_dateTimeFilterVm.GetIFilter()};

            var procPlot = _procUsedPlotInfo.GetPlot(sessions, filters);
            // Assigning the returned model replaces the bound one rather than editing the old
            // model in place.
            ProcPlotModel = _plotDataFormer.GetPlotModel(procPlot);

            var memoryPlot = _memoryUsedPlotInfo.GetPlot(sessions, filters);
            MemoryPlotModel = _plotDataFormer.GetPlotModel(memoryPlot);

            // Must run last: text records are dropped after the summary and plots have used them.
            appLogsStorage.RemoveTextLogRecords();
        }

       
    }
}
